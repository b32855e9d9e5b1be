/*
 * Produces race commentary in three styles, as display text plus an ordered list of voice clip
 * names to play. A caller picks a version of a comment kind with Pick, which draws from the table
 * LinesFor gives for the style and uses a caller-owned dictionary of last indices to avoid an
 * immediate repeat, then hands that template and a Slots value to Fill. Fill copies the words
 * between brace tags and replaces each tag with spoken words from Gap, Time, Laps, Kmh, the place
 * ordinals or JerseyOf, naming one clip per stretch of words with Key and one per filled-in value.
 * Clips applies the same Key rule and the same number ranges to list every clip name a style's
 * comments can ask for, with the words to record. The bound constants and the clamps in the number
 * helpers must stay in step with the loops in Clips, so that every name Fill returns for a
 * template from the tables appears in that list; StyleFolder and ClipPrefix give the folder and
 * name prefix for a style's clips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

namespace PelveRen.Arcade.Games.Velodrome;

/// <summary>
/// The commentary text and voice clips.
///
/// A comment is assembled from sentence parts with numbers filled in
/// ("The yellow jersey is {gap} ahead"). Several versions of each comment exist,
/// so commentary does not repeat itself, and each filled-in comment is spoken by
/// playing its clips in order. The clip list uses the same parts: the words
/// between fill-ins and every number the game can fill in, each under the name
/// the game finds it by.
///
/// Every comment comes in three styles: the classic commentator who calls the
/// yellow jersey's race, the friendly coach who cheers the rider on, and the
/// tough coach who drives the rider on whatever happens.
/// </summary>
public static class Commentary
{
    /// <summary>
    /// Upper bounds every clip family is generated to. The number substituted
    /// into each slot is clamped to the same bounds, so every clip a comment
    /// asks for exists.
    /// </summary>
    const int MaxMinutes = 20;
    /// <summary>
    /// Only the upper end lives here: Laps raises anything below two to two itself, and the laps
    /// loop in Clips also starts at two, so both ends line up. Like every bound in this class, it
    /// must stay at or under eighty-nine, the last index NumberWords has a word for, or the word
    /// lookup would run off the end of that array.
    /// </summary>
    const int MaxLaps = 40;
    /// <summary>
    /// Kmh clamps every speed into this range and Clips records one clip per whole number in it, 61
    /// clips for 20 to 80. A reading of 95.4 is said as eighty kilometres an hour, and 12 as
    /// twenty.
    /// </summary>
    const int MinKmh = 20, MaxKmh = 80;

    /// <summary>The classic commentator's comments, by kind.</summary>
    public static readonly Dictionary<string, string[]> Lines =
        new()
        {
            ["intro.pursuit"] =
            [
                "Welcome to the velodrome for the individual pursuit. Two riders, and only the clock decides.",
                "The individual pursuit tonight, and the crowd is already on its feet for the yellow jersey.",
                "A pursuit is pure suffering, lap after lap, and the yellow jersey looks ready for it.",
                "Good evening, and what a night for the pursuit. Yellow on the home straight, the opponent across the track.",
                "It's the pursuit. Get the pacing right, and the yellow jersey could do something special here.",
                "Two riders on opposite sides of the track, chasing each other. This is the individual pursuit.",
            ],
            ["intro.timetrial"] =
            [
                "A time trial tonight: one rider, one clock, and nowhere to hide.",
                "Against the clock tonight. The yellow jersey is in the gate, and every hundredth counts.",
                "It's the race of truth. Just the yellow jersey and the clock.",
                "A time trial on the boards. Fast start, steady middle, empty the tank at the end.",
            ],
            ["intro.team"] =
            [
                "Welcome to the team pursuit. Four riders, inches apart, and the time taken on the third.",
                "The team pursuit, and the yellow team are ready. Smooth changes will win this one.",
                "It's the team pursuit, the most beautiful event on the track. Perfect lines, perfect changes.",
                "Teamwork tonight. The yellow team in the start gates, and the rivals across the track.",
            ],
            ["intro.scratch"] =
            [
                "Good evening from the velodrome. A scratch race: first across the line wins.",
                "The scratch race, and keep an eye on the yellow jersey tonight. The form is very good.",
                "A full field for the scratch race. Lots of laps, and one sprint at the end.",
                "Scratch race time. No points, no tricks, just first over the line.",
                "The bunch is ready for the scratch race, and so is the yellow jersey.",
            ],
            ["intro.elimination"] =
            [
                "The elimination race. Every two laps, the last rider is out. Stay near the front, yellow!",
                "It's the elimination: the devil takes the hindmost. Yellow must be sharp tonight.",
                "Welcome to the elimination. Stay out of the back, and stay out of trouble.",
                "The elimination race, and it's last man standing. Concentration, yellow!",
            ],
            ["intro.keirin"] =
            [
                "Welcome to the keirin. The derny leads them out, then it's a drag race to the line.",
                "Keirin time. Patience behind the derny, then pure speed. Watch the yellow jersey.",
                "The keirin, and the riders are lining up behind the motorbike. This will be explosive.",
                "It's the keirin. Find the right wheel, wait, and then go.",
            ],
            ["intro.sprint"] =
            [
                "The match sprint. Two riders, three laps of cat and mouse, and a flat-out finish.",
                "The match sprint, one against one. Who blinks first? Our money is on yellow.",
                "It's a sprint duel. Tactics first, then raw power.",
                "One on one in the match sprint. Nerves of steel needed here.",
            ],
            ["intro.live"] =
            [
                "A live race tonight, with riders from all around the world. Good luck, yellow jersey!",
                "Real riders from near and far on the line tonight. We're behind the yellow jersey all the way.",
                "It's a live race, and these are real riders, not robots. Bring your best, yellow!",
                "Riders logging in from all over the world for this one. Let's see what the yellow jersey can do.",
            ],
            ["start"] =
            [
                "And they're away!",
                "There's the gun, and we're racing!",
                "Off they go!",
                "The race is on!",
                "And we're under way!",
                "Here we go!",
                "They're off, and the crowd goes wild!",
                "Away they go, and yellow gets a good start!",
                "And we are racing!",
                "Go, go, go! The race has started!",
            ],
            ["ahead"] =
            [
                "The yellow jersey is {gap} ahead.",
                "Yellow leads by {gap}.",
                "{gap} to the good for the yellow jersey.",
                "Yellow is up by {gap}, and looking strong.",
                "At the split, yellow is {gap} in front.",
                "Lovely riding from the yellow jersey, {gap} up.",
                "{gap} in hand for yellow.",
                "Yellow has {gap} on the opponent now.",
                "The clock says yellow is {gap} up.",
                "Yellow is ahead by {gap}. Keep it going!",
            ],
            ["behind"] =
            [
                "The yellow jersey is {gap} behind, but there's time yet.",
                "Yellow is {gap} down. Dig in!",
                "{gap} to make up for the yellow jersey.",
                "Yellow trails by {gap}. Come on, yellow!",
                "At the split, yellow is {gap} down, and needs to find something.",
                "{gap} down for yellow. Plenty of race left.",
                "The gap is {gap}, and yellow has work to do.",
                "Yellow is losing {gap} at the moment. Stay calm, ride your race.",
            ],
            ["level"] =
            [
                "It's dead level at the split! Nothing in it!",
                "They're neck and neck. You couldn't put a cigarette paper between them.",
                "All square at the split! What a contest!",
                "Level pegging! It couldn't be closer.",
            ],
            ["turned"] =
            [
                "Yellow has turned it around! Now {gap} ahead!",
                "What a comeback! Yellow is in front by {gap}!",
                "The tables have turned. Yellow leads by {gap}!",
            ],
            ["slipping"] =
            [
                "Oh, yellow has lost the lead. {gap} down now.",
                "The opponent is back in front, by {gap}.",
                "Yellow has slipped behind, {gap} down. Time to respond!",
            ],
            ["closing"] =
            [
                "Yellow is clawing it back!",
                "The gap is coming down. Yellow is closing!",
                "Yellow is reeling the opponent in!",
                "Look at that, yellow is gaining with every lap!",
            ],
            ["growing"] =
            [
                "Yellow is pulling away!",
                "The gap is growing, and yellow is in total control.",
                "Yellow is extending the lead, lap after lap.",
                "This is becoming a masterclass from the yellow jersey.",
            ],
            ["halfway"] =
            [
                "We're at halfway.",
                "Halfway through the race now.",
                "That's the halfway point. The hard part is still to come.",
                "Half the race done. Now we find out who has paced it right.",
            ],
            ["speed"] =
            [
                "Yellow is doing {kmh}.",
                "{kmh} on the boards for the yellow jersey.",
                "Flying round at {kmh}!",
                "The speed is up to {kmh}.",
                "Yellow is holding {kmh}. Very impressive.",
            ],
            ["sofar"] =
            [
                "{time} on the clock, and yellow is holding the pace.",
                "The race clock shows {time}.",
                "{time} gone, and yellow looks comfortable.",
            ],
            ["leader"] =
            [
                "{jersey} is setting the pace at the front.",
                "It's {jersey} on the front of the bunch.",
                "{jersey} leads them round.",
                "{jersey} is doing the work at the front.",
                "{jersey} is pulling the bunch along.",
                "Out in front, it's {jersey}.",
                "{jersey} is keeping it honest at the front.",
                "{jersey} has taken up the running.",
            ],
            ["position"] =
            [
                "The yellow jersey sits {place}, waiting.",
                "Yellow in {place} position, biding the time.",
                "Yellow is {place}, {gap} off the front.",
                "Yellow is {place}, and {gap} down on the leader.",
                "Yellow is running {place} at the moment.",
            ],
            ["positiongood"] =
            [
                "Yellow is {place} in the line, nicely placed.",
                "Yellow is lying {place}, watching every move.",
                "{place} for yellow at the moment, tucked in out of the wind.",
                "Yellow sits {place}, saving energy for later.",
                "Yellow is {place}, perfectly placed to strike.",
            ],
            ["positionback"] =
            [
                "Yellow is {place}, near the back. Time to move up?",
                "Yellow is down in {place}, {gap} off the front.",
                "Yellow has drifted back to {place}. Careful now.",
                "{place} for yellow, a long way back.",
            ],
            ["moveup"] =
            [
                "Yellow moves up to {place}!",
                "The yellow jersey comes forward, up to {place} now.",
                "Here comes yellow, up into {place}!",
                "Yellow is moving through the field, now {place}!",
                "Up to {place} goes the yellow jersey.",
            ],
            ["lead"] =
            [
                "And the yellow jersey takes the lead!",
                "Yellow hits the front!",
                "Yellow goes to the front, and the crowd loves it!",
                "There's yellow, in front of the whole field!",
                "Yellow takes over at the front!",
                "The yellow jersey leads the race!",
                "Now it's yellow in front!",
            ],
            ["lostlead"] =
            [
                "{jersey} comes past the yellow jersey!",
                "{jersey} takes over at the front. Yellow will have to respond.",
                "{jersey} goes by! Can yellow hold the wheel?",
                "And {jersey} hits the front!",
                "{jersey} moves up and takes the lead from yellow.",
            ],
            ["yellowfront"] =
            [
                "The yellow jersey is driving the pace at the front.",
                "Yellow leads the bunch, with {jersey} on the wheel.",
                "Yellow is in charge of this race.",
                "Yellow sets the tempo, and the others are hanging on.",
                "{jersey} is sitting right behind the yellow jersey.",
                "Yellow is doing all the work at the front. Brave riding!",
                "Yellow is controlling this race from the front.",
                "{jersey} is following the yellow jersey closely.",
            ],
            ["yellowclear"] =
            [
                "Yellow leads by {gap}. Can anyone close it?",
                "Yellow has a gap of {gap}, and it's growing!",
                "{gap} back to {jersey}. Yellow is away!",
                "A solo move from yellow, {gap} clear!",
                "Yellow is {gap} clear of the bunch!",
            ],
            ["attack"] =
            [
                "Yellow goes! What an attack!",
                "The yellow jersey kicks, and they're all in trouble!",
                "Yellow is out of the saddle, flat out!",
                "Here's the move from yellow!",
                "Yellow attacks! Who can follow?",
                "A huge acceleration from the yellow jersey!",
                "Yellow opens up the sprint!",
                "And yellow launches!",
            ],
            ["togo"] =
            [
                "{laps} to go.",
                "{laps} remaining, and the pace is rising.",
                "Just {laps} to go now.",
                "We're down to {laps} to go.",
                "{laps} left in this race.",
            ],
            ["bell"] =
            [
                "There's the bell! One lap to go!",
                "The bell rings, one lap left!",
                "Last lap! Give it everything, yellow!",
                "The bell! This is it!",
                "One lap to go, and the crowd is on its feet!",
                "Ding ding! Final lap!",
            ],
            ["out"] =
            [
                "{jersey} is eliminated!",
                "And that's the end of the race for {jersey}.",
                "{jersey} is the one to go this time.",
                "Out goes {jersey}!",
                "{jersey} is caught at the back, and that's elimination.",
                "The judges call it: {jersey} is out.",
            ],
            ["safe"] =
            [
                "Yellow survives again!",
                "Safe again for the yellow jersey!",
                "Yellow is still in it!",
                "No problem for yellow there.",
            ],
            ["danger"] =
            [
                "Yellow is near the back! Careful now!",
                "Watch out, yellow, you're in the danger zone!",
                "Yellow needs to move up, or it could be over!",
                "Yellow is too far back here!",
            ],
            ["yellowout"] =
            [
                "Oh no, the yellow jersey is eliminated!",
                "That's the end for yellow. Heartbreaking!",
                "Yellow is out. So unlucky.",
            ],
            ["derny"] =
            [
                "The derny pulls off, and now it's a race!",
                "The motorbike swings away, three laps to go, here we go!",
                "The derny is off! Now it's every rider for themselves!",
            ],
            ["dernyon"] =
            [
                "They're all lined up behind the derny.",
                "The derny is winding up the pace.",
                "Still behind the motorbike, nobody wants to move too early.",
            ],
            ["catmouse"] =
            [
                "A real game of cat and mouse here!",
                "Nobody wants to lead. They're almost at a standstill!",
                "Slow, slow, slow. Who will go first?",
                "Yellow is watching, waiting for the moment.",
            ],
            ["livefill"] =
            [
                "Remember, these are real riders, racing from home all over the world.",
                "A great field in this live race tonight.",
                "Every rider out there is pushing the pedals for real.",
            ],
            ["cheer"] =
            [
                "Come on, yellow, dig deep!",
                "The crowd is roaring for the yellow jersey!",
                "What a ride from the yellow jersey!",
                "Smooth as silk from the yellow jersey.",
                "Yellow is really flying now!",
                "This is a great race, and yellow is right in it!",
                "Beautiful pedalling from yellow.",
                "Listen to this crowd!",
                "Yellow looks so strong tonight.",
                "Perfect line, perfect rhythm from yellow.",
                "The legs are burning, but yellow keeps going.",
                "What a performance we're seeing here.",
                "Yellow is making it look easy.",
                "Great racing here at the velodrome!",
                "Concentration on the face of the yellow jersey.",
                "This is what track racing is all about!",
            ],
            ["caught"] =
            [
                "Yellow has caught the opponent! A magnificent ride!",
                "The catch is made! Yellow wins it!",
                "Yellow has caught them! What a performance!",
            ],
            ["wascaught"] =
            [
                "Yellow has been caught. Tough luck tonight.",
                "Oh, the yellow jersey is caught. That's the race.",
                "Caught! Not yellow's night.",
            ],
            ["won"] =
            [
                "Yellow wins it! What a ride!",
                "Victory for the yellow jersey! The velodrome erupts!",
                "Yellow takes it, and what a finish that was!",
                "It's the yellow jersey! A brilliant win!",
                "Yellow wins! Arms in the air!",
                "Unbelievable! The yellow jersey is the winner!",
                "Yes! Yellow wins the race!",
                "What a winner! The yellow jersey takes the honours!",
            ],
            ["wontime"] =
            [
                "Yellow wins in {time}!",
                "The yellow jersey wins it, with a time of {time}!",
                "Victory for yellow, in {time}!",
                "Yellow wins! The time: {time}.",
            ],
            ["place"] =
            [
                "Yellow crosses the line in {place}.",
                "{place} for the yellow jersey. Well ridden.",
                "Yellow finishes {place}. There's always next time.",
                "{place} place for yellow tonight.",
                "Yellow takes {place}. A solid ride.",
            ],
            ["podium"] =
            [
                "{place} for yellow! A podium finish!",
                "Yellow on the podium, in {place}!",
                "A great ride from yellow, {place} place!",
            ],
            ["lost"] =
            [
                "Not this time for yellow, but what a fight.",
                "Yellow loses out, by {gap}. So close.",
                "Beaten by {gap}. Yellow gave it everything.",
                "So close for yellow, just {gap} in it.",
            ],
            ["finished"] =
            [
                "Yellow stops the clock at {time}.",
                "The final time for the yellow jersey: {time}.",
                "{time} for the yellow jersey. What a ride.",
            ],
        };

    /// <summary>
    /// What the numbers from zero to eighty-nine are said as. Every number the
    /// game fills in is one of these, so the audio file name for it can be worked
    /// out from the number itself.
    /// </summary>
    public static readonly string[] NumberWords = new[]
        {
            "zero","one","two","three","four","five","six","seven","eight","nine","ten","eleven","twelve",
            "thirteen","fourteen","fifteen","sixteen","seventeen","eighteen","nineteen",
        }
        .Concat(Enumerable.Range(20, 70).Select(n => new[]
        {
            "twenty","thirty","forty","fifty","sixty","seventy","eighty",
        }[n / 10 - 2] + (n % 10 == 0 ? "" : "-" + new[] { "", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" }[n % 10])))
        .ToArray();

    /// <summary>Words for finishing places: first, second, third...</summary>
    public static readonly string[] OrdinalWords = ["", "first", "second", "third", "fourth", "fifth", "sixth", "seventh", "eighth", "ninth"];

    /// <summary>
    /// Jersey colours the race can wear, each with a name that reads naturally in
    /// a sentence. JerseyName picks the closest one to a rider's shirt, so the
    /// commentary always has a name for it.
    /// </summary>
    public static readonly (string Name, Color Color)[] Jerseys =
    {
        ("yellow", new Color(255, 225, 40)),
        ("red", new Color(230, 50, 50)),
        ("blue", new Color(60, 110, 255)),
        ("green", new Color(50, 200, 80)),
        ("purple", new Color(180, 80, 235)),
        ("orange", new Color(255, 140, 30)),
        ("turquoise", new Color(40, 200, 210)),
        ("silver", new Color(200, 200, 210)),
        ("brown", new Color(150, 90, 50)),
        ("pink", new Color(255, 105, 180)),
        ("white", new Color(245, 245, 245)),
        ("black", new Color(30, 30, 34)),
    };

    /// <summary>The names of the commentary styles.</summary>
    public static readonly string[] StyleNames = { "CLASSIC", "FRIENDLY COACH", "TOUGH COACH" };

    /// <summary>A one-line description of each commentary style.</summary>
    public static readonly string[] StyleHints =
    {
        "A TV COMMENTATOR, ON THE YELLOW JERSEY'S SIDE",
        "A FRIENDLY COACH: CHEERS YOU ON WHATEVER HAPPENS",
        "A TOUGH COACH: TELLS YOU OFF WHEN YOU'RE BEHIND, AND PUSHES YOU EVEN IN FRONT",
    };

    /// <summary>
    /// The same comments as a friendly coach: cheery and encouraging. Every
    /// comment comes in several versions, and every slot is filled the way the
    /// classic lines fill theirs.
    /// </summary>
    public static readonly Dictionary<string, string[]> Friendly = new()
    {
        ["intro.pursuit"] = ["It's pursuit time, and I just know you're going to be amazing!", "Here we go, the individual pursuit! You've trained for this, you've got this!", "Big smile, deep breath. This pursuit is yours for the taking!", "Me and the whole crowd are behind you tonight. Let's have a brilliant pursuit!"],
        ["intro.timetrial"] = ["Just you and the clock tonight, and I believe in you completely!", "Time trial time! Ride your own race, and you'll be fantastic!", "Every hundredth counts, and you're going to make every one of them count!"],
        ["intro.team"] = ["Team pursuit! Your team is ready, and you're the heart of it!", "Four riders, one dream. Let's show them how it's done, team yellow!", "I love the team pursuit, and I love this team! Let's go!"],
        ["intro.scratch"] = ["It's the scratch race, and I've got a really good feeling about you tonight!", "First over the line wins, and that could absolutely be you!", "Scratch race! Stay calm, stay smart, and you'll be up there!", "What a field, and you belong right at the front of it!"],
        ["intro.elimination"] = ["The elimination race! Stay sharp, stay near the front, and you'll be the last one standing!", "Elimination time! You're quick, you're clever, you've got this!", "One rider out every two laps, but not you, not tonight!"],
        ["intro.keirin"] = ["Keirin time! Sit tight behind the derny, then unleash that amazing sprint!", "The keirin! Patience, then power. I can't wait to see you fly!", "Behind the motorbike, then it's all yours. Let's go!"],
        ["intro.sprint"] = ["The match sprint! One against one, and my money is on you every time!", "Sprint duel! Trust your legs, trust your timing, you're going to be great!", "Cat and mouse, then a flat-out finish. You were born for this!"],
        ["intro.live"] = ["A live race with riders from all over the world, and you're my favourite!", "Real riders tonight, and you're going to show them what you've got!", "Live racing! The whole world is watching, and you're going to be brilliant!"],
        ["start"] = ["And you're off! Go, go, go!", "Brilliant start! Here we go!", "Off you go, and you look fantastic!", "Yes! We're racing!", "Lovely start! Let's do this!", "Go on! You've got this!", "And you're off! Go, go, go!", "That's it, lovely start! Find your rhythm!"],
        ["ahead"] = ["You're {gap} ahead! Amazing!", "{gap} up! You're flying!", "Look at you, {gap} in front! Brilliant!", "You're leading by {gap}! Keep smiling, keep pedalling!", "{gap} to the good! I'm so proud of you!", "Wonderful! {gap} ahead and looking so strong!", "{gap} clear! This is your day!", "You're {gap} ahead and it looks so easy for you!"],
        ["behind"] = ["Only {gap} behind, you can absolutely do this!", "{gap} down, but I believe in you!", "Just {gap} to find. You've got so much more in there!", "{gap} behind, no worries at all, you're a fighter!", "Keep going! {gap} is nothing for you!", "Stay positive! {gap} down, and plenty of time to turn it round!", "Only {gap} behind. You can catch that, I know you can!", "{gap} down, but you're getting stronger every lap!", "Just {gap}! Chin up, legs round, here we go!"],
        ["level"] = ["Dead level! It's all to play for, and you're looking great!", "Neck and neck! Now's your moment!", "All square! Come on, you can edge this!", "Neck and neck! Give it a little nudge!"],
        ["turned"] = ["You did it! You turned it round! {gap} ahead now!", "Yes! Yes! You're in front by {gap}! Incredible!", "What a comeback! {gap} up! I knew you could!", "You've turned it round! {gap} up now! Fantastic!"],
        ["slipping"] = ["Just {gap} down now, no panic, you'll get it back!", "Lost the lead by {gap}, but you're still so strong. Fight back!", "{gap} behind, that's fine, that's absolutely fine. Go get it!", "{gap} now. No worries, stay with it, you're doing great!"],
        ["closing"] = ["You're closing! Look at that!", "It's coming back! You're amazing!", "Every lap you're getting closer! Keep it up!", "You're reeling them in! Keep it coming!", "Closer and closer! I love it!"],
        ["growing"] = ["You're pulling away! Fantastic!", "The gap is growing! You're unstoppable!", "Further and further ahead! What a ride!", "The gap keeps growing! You're unstoppable!", "Further ahead every lap! Superb!"],
        ["halfway"] = ["Halfway! You're doing so well!", "Halfway there, and you look brilliant!", "That's half the race done. The best is still to come!", "Halfway! And you're looking better than ever!"],
        ["speed"] = ["Wow, {kmh}! You're flying!", "{kmh}! That's so fast!", "Look at that speed, {kmh}! Amazing legs!", "{kmh}! You're a rocket!", "Look at that speed! {kmh}!"],
        ["sofar"] = ["{time} gone, and you're riding beautifully!", "{time} on the clock, and you're doing great!", "{time} in, and I'm loving every second of it!", "{time} on the clock and you're still going strong!"],
        ["leader"] = ["{jersey} is leading, but you're right there!", "{jersey} on the front, doing all the work for you. Clever!", "Let {jersey} pull you along. Smart riding!", "{jersey} is in front, and you're ready to pounce!", "{jersey} is leading for now, but you're coming!"],
        ["position"] = ["You're {place}, and you're looking good!", "{place} at the moment, and so much more to come!", "You're {place}, {gap} off the front. Easy to close!", "Sitting {place}, stay relaxed, you're doing great!"],
        ["positiongood"] = ["You're {place}, perfectly placed! Brilliant!", "{place}! Right where you want to be!", "Lovely position, {place}, ready to strike!", "You're {place} and riding so smart!", "You're {place}! That's a fantastic place to be!"],
        ["positionback"] = ["You're {place}, but you can move up any time you like!", "{place} for now, plenty of time to come through!", "A little way back in {place}, but I believe in you!", "You're {place}, {gap} back. Plenty of time, you've got this!"],
        ["moveup"] = ["Up to {place}! Brilliant!", "You're moving up, {place} now! Keep going!", "Yes! Into {place}! Fantastic!", "Look at you go! {place} now!", "Up to {place}! Here you come!"],
        ["lead"] = ["You're in the lead! Amazing!", "Yes! You're out in front!", "Leading the race! I knew you could!", "Front of the race! You're incredible!", "You're in front! Everybody look at you!", "The lead is yours! Wonderful!"],
        ["lostlead"] = ["{jersey} came past, but you'll get them back!", "{jersey} is in front now. No problem, stay with them!", "{jersey} took the lead. Hang on, you've got this!", "{jersey} nips past, but you'll be right back!"],
        ["yellowfront"] = ["You're leading them all! What a sight!", "You're setting the pace, and {jersey} can barely hang on!", "Look at you, controlling the whole race!", "{jersey} is hiding behind you. That's how strong you are!", "You're on the front, ahead of {jersey}! Looking so good!"],
        ["yellowclear"] = ["{gap} clear! You're on your own and flying!", "You've got {gap} on {jersey}! Incredible!", "A gap of {gap}! Nobody can catch you!"],
        ["attack"] = ["Go! Go! Go! What an attack!", "That's it! Everything you've got!", "Here you go! Fly!", "Yes! Out of the saddle! Brilliant!", "Attack! Nobody can follow you!", "Here comes the attack! Yes! Yes!", "That's the move! Go with all your heart!"],
        ["togo"] = ["Just {laps} to go! You're doing so well!", "{laps} left! Nearly there!", "Only {laps} to go! You've got this!", "{laps} remaining, and you look so strong!", "{laps} to go! You're nearly there!"],
        ["bell"] = ["The bell! Last lap! Give it everything!", "One lap to go! This is your moment!", "Final lap! Go, go, go!", "Last lap! I'm screaming for you!", "The bell! Give it everything, I believe in you!"],
        ["out"] = ["{jersey} is out, and you're still in it! Brilliant!", "Bye bye, {jersey}! You're safe!", "{jersey} is eliminated. You're doing great!"],
        ["safe"] = ["Safe again! You're amazing!", "Still in! Well done!", "You survived! Fantastic riding!", "Safe again! Brilliantly done!"],
        ["danger"] = ["Move up a little, you can do it!", "You're near the back. Just a little push, and you're safe!", "Come on, a few places up and you're fine!", "Careful, you're near the back! A little push and you're safe!"],
        ["yellowout"] = ["Oh, you're out, but you rode so well! I'm proud of you!", "Eliminated, but what a fighter you are! Next time!"],
        ["derny"] = ["The derny's off! Now show them that sprint!", "Here we go, it's all yours now!"],
        ["dernyon"] = ["Sit tight behind the derny, you're doing perfectly!", "Stay calm behind the motorbike. Your moment will come!"],
        ["catmouse"] = ["Nice and patient, you're so clever!", "Wait for it, wait for it, you'll know when!", "Keep watching, you're in control!"],
        ["livefill"] = ["Real riders all over the world, and you're my favourite!", "Everyone's racing for real, and you're doing brilliantly!"],
        ["cheer"] = ["Come on! You've got this!", "You're amazing! Keep going!", "I'm so proud of you!", "What a rider you are!", "You look so strong today!", "Beautiful pedalling! Keep it up!", "The crowd loves you!", "Smile, you're doing brilliantly!", "You were born to ride the boards!", "Every pedal stroke is perfect!", "Keep that rhythm, it's wonderful!", "Nobody wants it more than you!", "Go on! You're my favourite rider!", "Smooth pedalling, lovely position. Textbook!", "Everyone's cheering for you!", "You make this look easy!", "Breathe, smile, push. You're doing so well!", "I could watch you ride all day!"],
        ["caught"] = ["You caught them! You're a superstar!", "Caught! What an incredible ride!", "You caught them! Unbelievable!"],
        ["wascaught"] = ["You got caught, but you gave it everything. That's what counts!", "Caught this time, but I'm still your biggest fan!"],
        ["won"] = ["You won! You won! I knew you could!", "Winner! You're incredible!", "Yes! Victory! You absolute star!", "You did it! First place! I'm so happy!", "Champion! What a ride!", "You won! You absolute star!"],
        ["wontime"] = ["You won, in {time}! Amazing!", "Victory in {time}! You're a star!", "First place, {time}! Brilliant!"],
        ["place"] = ["{place}! Great ride, I'm so proud of you!", "You finished {place}, and you gave it everything!", "{place} place! Well done, you!", "{place}, and you'll be even better next time!", "{place}! What a ride, I'm so proud of you!"],
        ["podium"] = ["{place}! On the podium! Fantastic!", "A podium for you, {place}! I'm thrilled!"],
        ["lost"] = ["Just {gap} in it! So close, and so brave!", "Beaten by only {gap}. You were wonderful!", "Not this time, but what a fighter! Well done!", "Only {gap} in it. You were brilliant, honestly!"],
        ["finished"] = ["{time}! What a ride!", "You stopped the clock at {time}! Brilliant!", "{time}, and you should be really proud!", "{time}! Superb effort, well done!"],
    };

    /// <summary>
    /// The same comments as a tough coach: blunt, and with no time for excuses.
    /// </summary>
    public static readonly Dictionary<string, string[]> Tough = new()
    {
        ["intro.pursuit"] = ["Right. Pursuit. Don't go off like an idiot and blow up after two laps.", "Individual pursuit. Just you and the clock, so no excuses tonight.", "Pursuit time. I want even laps, not a fireworks show and then a funeral.", "Listen to me. Head down, hold the pace, and don't you dare look at the scoreboard."],
        ["intro.timetrial"] = ["Time trial. Nobody to blame but yourself. Let's see what you're made of.", "Against the clock. And the clock doesn't care about your feelings.", "Race of truth. Let's find out if you've actually been training."],
        ["intro.team"] = ["Team pursuit. Your team is counting on you, so don't be the weak link.", "Smooth changes, tight wheels. If you drop off, I'll hear about it.", "Team pursuit. Do your turn, then get back on. It's not complicated."],
        ["intro.scratch"] = ["Scratch race. First over the line wins. Second is just the first loser.", "Right, scratch race. Stay out of the wind and stop daydreaming.", "Scratch race. I don't want to see you sitting at the back all night.", "Full field. Be smart for once, and be there at the end."],
        ["intro.elimination"] = ["Elimination. If you're last, you're out, and I'll be very disappointed.", "The elimination. Stay out of the back, or don't bother coming home.", "Elimination race. Concentrate, or you'll be the first one out. Again."],
        ["intro.keirin"] = ["Keirin. Sit behind the derny and do not go too early. I mean it.", "Keirin. Patience, then everything. Not the other way round.", "Behind the bike, then a proper sprint. Not a little jog. A proper sprint."],
        ["intro.sprint"] = ["Match sprint. Don't blink first, and don't let them bully you.", "One on one. If you lose this, you lose it on your own.", "Sprint duel. Watch them like a hawk, then hit it hard."],
        ["intro.live"] = ["Real riders tonight. They won't feel sorry for you, so don't expect it.", "Live race. These people actually trained. Did you?", "Riders from all over the world. Don't embarrass us."],
        ["start"] = ["Go! Move it!", "Off you go. Pedal!", "Go on then, what are you waiting for?", "Race is on. Wake up!", "Go, go! Don't just sit there!", "Go! And no sightseeing!", "Off you go. Make it hurt."],
        ["ahead"] = ["{gap} up. Don't you dare ease off.", "You're {gap} ahead. So what? Keep pushing.", "{gap} in front. That's not enough. I want more.", "{gap} up. Did I say you could relax? No.", "Ahead by {gap}. Now make it double.", "{gap}. Fine. Now stop admiring it and ride.", "{gap} up. I've seen you do better. Push.", "Ahead by {gap}. It's nothing. Keep the hammer down."],
        ["behind"] = ["{gap} down! Get a grip, you're not giving it everything!", "You're {gap} behind. Is that really all you've got?", "{gap}! Come on, you can do so much more than that!", "{gap} down. Pathetic. Pull yourself together!", "You're losing {gap}! Stop riding like it's a Sunday stroll!", "{gap} behind. My grandmother rides faster than that!", "{gap} down. Stop feeling sorry for yourself and pedal!", "{gap} down! What are you doing back there?", "{gap} behind. Come on, you can do much more than that!", "{gap}. Pathetic. Get your backside off the saddle and fight!"],
        ["level"] = ["Level. Level isn't winning. Find something!", "Dead even. So go and break them!", "All square. That means you're not trying hard enough.", "Level. Level is losing. Go!"],
        ["turned"] = ["About time. {gap} up. Now keep it there.", "Finally! {gap} ahead. Took you long enough.", "{gap} in front at last. Don't you dare give it back.", "{gap} up at last. About time."],
        ["slipping"] = ["{gap} down now! You gave it away! Get it back!", "You've thrown the lead away, {gap} behind! Wake up!", "{gap} down! What are you doing? Fight!", "{gap} now. You're fading. Stop it!"],
        ["closing"] = ["That's better. Keep closing. Don't stop now.", "Coming back. Now do it faster.", "Closing in. See? You could have done that all along.", "You're closing. Why didn't you do that earlier?", "Closing in. Keep going, don't you dare stop now!"],
        ["growing"] = ["Gap's growing. Good. Make it bigger.", "Pulling away. Don't get cocky, keep pushing.", "That's more like it. Keep turning the screw.", "The gap's growing. Good. Now grow it more.", "More time each lap. That's the minimum I expect."],
        ["halfway"] = ["Halfway. Don't you dare fade now.", "Half done. The hard part starts now, so harden up.", "Halfway. If you're tired already, that's your problem.", "Halfway. The hard part starts now. No excuses."],
        ["speed"] = ["{kmh}. I've seen faster.", "{kmh}. Is that it? Come on!", "You're doing {kmh}. Find another gear!", "{kmh}. Not bad. Now go faster.", "{kmh}? Is that it?", "{kmh}. My grandmother does that on her shopping bike."],
        ["sofar"] = ["{time} gone. Stop counting and start racing.", "{time} on the clock. Feels long? Tough.", "{time}. And I still haven't seen your best.", "{time} gone, and you've barely started working."],
        ["leader"] = ["{jersey} is on the front. Why isn't that you?", "{jersey} leads. Are you just going to let that happen?", "{jersey} doing the work. At least use the wheel properly.", "{jersey} in front. Get up there!", "{jersey} is leading. You're letting that happen?"],
        ["position"] = ["You're {place}. That's not good enough.", "{place}. Move. Up.", "You're {place}, {gap} off the front. Close it!", "{place}? Seriously? Come on!"],
        ["positiongood"] = ["{place}. Fine. Don't get comfortable.", "You're {place}. Now don't waste it.", "{place}, good position. Don't mess it up.", "{place}. Don't get comfy."],
        ["positionback"] = ["{place}! What are you doing back there? Move!", "You're {place}. Wake up and get to the front!", "{place}, at the back like a tourist. Get up there!", "Down in {place}, {gap} off the front. Disgraceful. Move up!", "{place}, {gap} back. Get a grip and move up!"],
        ["moveup"] = ["Up to {place}. Keep going, I didn't say stop.", "{place}. Better. Not good enough yet.", "{place} now. More!", "{place}. Finally. Keep moving."],
        ["lead"] = ["In the lead. Now don't sit up like an idiot.", "Front of the race. Prove you belong there.", "You're leading. Everyone's coming for you, so push!", "You're in front. Now prove you deserve it.", "Leading. Don't look back, look forward and push."],
        ["lostlead"] = ["{jersey} just rode past you! Are you going to take that?", "{jersey} in front now. Get on that wheel, now!", "You let {jersey} through? Unbelievable! Go after them!", "{jersey} just took it off you! Wake up!"],
        ["yellowfront"] = ["You're on the front. Don't you dare slow down.", "Leading, with {jersey} sucking your wheel. Drop them!", "You're in charge. Now act like it and push.", "{jersey} is sitting on you, getting a free ride. Make it hurt!", "In front of {jersey}. Stay there or else."],
        ["yellowclear"] = ["{gap} clear. Not enough. Keep going!", "{gap} on {jersey}. Make it more!", "You've got {gap}. Don't look back, just ride!"],
        ["attack"] = ["Yes! Now! Everything! Go!", "That's it! Empty the tank!", "Go! Harder! Harder!", "Now we're talking! Don't stop!", "Attack! Now! Don't think, go!", "Go now! Are you waiting for an invitation?"],
        ["togo"] = ["{laps} to go. Stop saving it, there's nothing to save it for!", "{laps} left. Get your act together!", "{laps} to go. If you've got anything left, I want it now!", "{laps} to go. Empty the tank."],
        ["bell"] = ["Bell! Last lap! Everything you've got, and then some!", "Last lap! If you don't empty yourself now, don't talk to me later!", "The bell! Go! Go! Don't you dare hold back!", "Bell lap! If you've got anything left, I want it now!"],
        ["out"] = ["{jersey} is out. Good. Don't be next.", "There goes {jersey}. That'll be you if you don't wake up.", "{jersey} eliminated. Stay out of the back!"],
        ["safe"] = ["Safe. Barely. Stop cutting it so fine!", "Still in. No thanks to your positioning.", "Safe. Barely. Don't make me watch that again."],
        ["danger"] = ["You're at the back! Get up there now!", "Danger zone! Move it, or you're going home!", "What are you doing at the back? Move up!", "You're at the back! Do you want to go home early?"],
        ["yellowout"] = ["Out. I told you to stay out of the back. Did you listen? No.", "Eliminated. Well, that was embarrassing."],
        ["derny"] = ["Derny's gone. Now race, properly!", "Bike's off! Go! What are you waiting for?"],
        ["dernyon"] = ["Sit on the derny. Don't you dare go early.", "Behind the bike. Patience. Not your strong point, I know."],
        ["catmouse"] = ["Don't fall asleep! Watch them!", "Stop dithering and decide!", "Patience, but don't you dare get caught napping."],
        ["livefill"] = ["These are real riders. They're not going to wait for you.", "Somebody out there wants this more than you. Prove them wrong."],
        ["cheer"] = ["Come on! You can do more than that!", "Pull yourself together! You're not giving it everything!", "Is that it? Is that really all you've got?", "Stop riding like you're on your way to the shops!", "Harder! Harder!", "My grandmother would be ahead of you by now!", "Stop making faces and pedal!", "Pain is temporary. Losing is forever. Pedal!", "I've seen more effort from a parked car!", "Dig in! I know there's more in there!", "No slacking! Push, push, push!", "You call that effort? Come on!", "Get it together! You're not even giving half of what you've got!", "Pedal like you mean it!", "Stop dawdling!", "Wake up! This is a race, not a coffee ride!", "Your legs are fine. It's your head. Push!", "I've seen snails with more fight!"],
        ["caught"] = ["Caught them. Good. That's what we train for.", "You caught them. Fine. Don't get used to the praise.", "You caught them. That's what I'm talking about!"],
        ["wascaught"] = ["Caught! Absolutely shocking. We're having words after this.", "You got caught. Pathetic. Back to training tomorrow, early."],
        ["won"] = ["You won. About time. Don't let it go to your head.", "Winner. Fine. I knew you had it in you, so why do you make me suffer?", "First. Good. Now do it again next week.", "You won. See what happens when you actually try?", "You won. Good. Same again tomorrow, only faster."],
        ["wontime"] = ["Won it in {time}. Could have been quicker.", "Victory, {time}. Not bad. Not perfect either."],
        ["place"] = ["{place}. Is that what you came here for?", "{place}. Not good enough. We go again tomorrow.", "{place}. I expected more. You did too, I hope.", "Finished {place}. Go and think about what you did.", "{place}. You can do much better than that and you know it."],
        ["podium"] = ["{place}. On the podium, but not on the top step. Why not?", "{place}. A podium. Don't celebrate too much, it's not a win."],
        ["lost"] = ["Lost by {gap}. Somewhere out there, you left {gap} on the track.", "Beaten by {gap}. Unacceptable. We go again.", "Lost. That's what happens when you hold back.", "Lost by {gap}. That's on you. Train harder."],
        ["finished"] = ["{time}. We can work with that. Barely.", "{time}. You can go faster, and you know it.", "Stopped the clock at {time}. Next time, faster.", "{time}. Not bad. Not good either."],
    };

    /// <summary>
    /// The values a comment's fill-ins are taken from: a time gap, a clock time,
    /// a place, a lap count, a speed and a jersey colour.
    /// </summary>
    /// <param name="Jersey">
    /// The jersey colour this comment is about, or null for red.
    /// </param>
    public sealed record Slots(double? Gap = null, double? Time = null, int? Place = null, int? Laps = null, double? Kmh = null, Color? Jersey = null);

    /// <summary>
    /// Picks a version of a comment at random, never the one last picked for
    /// the same kind, and remembers the pick.
    /// </summary>
    /// <param name="style">The commentary style the comment is taken from.</param>
    public static string Pick(string kind, Random rng, Dictionary<string, int> last, CommentaryStyle style = CommentaryStyle.Classic)
    {
        // The dictionary indexer throws KeyNotFoundException when the kind is not in the chosen
        // style's table, so any kind the game asks for must be present in the table of every style
        // it can be played in.
        var list = LinesFor(style)[kind];
        // First draw over the whole list, from 0 to Length - 1.
        int i = rng.Next(list.Length);
        // The last dictionary is keyed by kind alone, not by style, so one dictionary serves all
        // three tables. A one-entry list skips the check because there is nothing else to pick,
        // and a kind with no entry yet keeps its first draw. On a clash the redraw below adds
        // between 1 and Length - 1 steps and wraps, landing evenly on one of the other entries:
        // with four entries and prev 2, Next(3) gives 0, 1 or 2, and (3 + that) % 4 gives 3, 0 or
        // 1, never 2.
        if (list.Length > 1 && last.TryGetValue(kind, out int prev) && prev == i)
            i = (i + 1 + rng.Next(list.Length - 1)) % list.Length;   // never the one just shown
        // The index, not the text, is what the next call for this kind compares its draw against.
        // The caller owns the dictionary and must pass the same one on each call for the no-repeat
        // rule to hold from one comment to the next.
        last[kind] = i;
        // Returns the raw template with its braces still in it; Fill turns it into words and clip
        // names.
        return list[i];
    }

    /// <summary>
    /// Works through a comment's template, filling in its parts, and returns the
    /// resulting text together with the clip names that text is spoken by, in
    /// order. The clip name is worked out from the words rather than written
    /// down, with the same rule the clip list uses, which is how each clip is
    /// found. A stretch of words that yields no name adds no clip.
    /// </summary>
    public static (string Text, List<string> Clips) Fill(string template, Slots slots)
    {
        // Text and clips are built side by side in one pass, so the clip order follows the reading
        // order of the comment.
        var text = new StringBuilder();
        var clips = new List<string>();
        // i always sits at the start of the template or just after the last closing brace used.
        // The loop ends at the break below when no '{' is left, or by the loop condition when a
        // fill-in closes exactly at the end of the template.
        for (int i = 0; i < template.Length;)
        {
            // literal words up to the next fill-in (the whole rest of the
            // comment when there are no more)
            int open = template.IndexOf('{', i);
            // The literal goes to AddLiteral with its spaces and punctuation intact. Key ignores
            // leading and trailing punctuation, so this raw stretch gets the same name as the
            // trimmed one Clips records for it. An empty stretch, such as the one before a leading
            // fill-in or between two adjacent fill-ins, adds nothing.
            AddLiteral(open < 0 ? template[i..] : template[i..open], text, clips);
            // No '{' left means the literal just added was the tail of the comment, so there is no
            // tag to read.
            if (open < 0) break;

            // The tag runs to the first '}' after the '{', so every '{' in a template needs a
            // matching '}' after it.
            int close = template.IndexOf('}', open);
            // The bare name between the braces, such as gap from {gap}; it is matched
            // case-sensitively in the switch below.
            var tag = template[(open + 1)..close];
            // Each branch yields the spoken words and the clip names for them. Missing slot values
            // fall back to defaults: gap to zero, which Gap says as zero point one seconds because
            // it never goes below one tenth; time to zero, said as zero seconds; place to first,
            // laps to two, speed to forty and jersey to red. The place is clamped to 1..9, the
            // range OrdinalWords and the place clips cover, so a place of 12 is read as ninth.
            var (words, phrases) = tag switch
            {
                "gap" => Gap(slots.Gap ?? 0),
                "time" => Time(slots.Time ?? 0),
                "place" => (OrdinalWords[Math.Clamp(slots.Place ?? 1, 1, 9)], new List<string> { $"place-{Math.Clamp(slots.Place ?? 1, 1, 9)}" }),
                "laps" => Laps(slots.Laps ?? 2),
                "kmh" => Kmh(slots.Kmh ?? 40),
                "jersey" => JerseyOf(slots.Jersey ?? Color.Red),

                // A fill-in the game has no number for says nothing, which reads
                // better than keeping the braces in the text.
                _ => ("", new()),
            };

            // A fill-in at the very start of a comment begins the sentence, so
            // it gets a capital letter.
            if (text.Length == 0 && words.Length > 0)
                words = char.ToUpperInvariant(words[0]) + words[1..];

            // Worked example: "{gap} to the good for the yellow jersey." with a Gap of 1.37 gives
            // the text "One point four seconds to the good for the yellow jersey." and the clips
            // gap-1-4 and then to-the-good-for-the-yellow-jersey. The capital comes from the check
            // above, since the empty leading literal added no text.
            text.Append(words);
            // Time can give two clip names at once, minutes and then seconds, so the whole list is
            // added in order rather than a single name.
            clips.AddRange(phrases);
            // Resumes right after the '}', so the next literal starts there and the tag itself
            // never reaches the text.
            i = close + 1;
        }
        // Both results follow the template's order, so playing the clips one after another speaks
        // the comment as it is written. For "Yellow leads by {gap}." with a Gap of 0.5 the clips
        // are yellow-leads-by and gap-0-5; the final full stop gives text but no clip.
        return (text.ToString(), clips);
    }

    /// <summary>
    /// Adds a literal stretch of a comment: its words go on the text, and its
    /// clip name (if the stretch has one) is added to the clips to be spoken.
    /// </summary>
    static void AddLiteral(string literal, StringBuilder text, List<string> clips)
    {
        // Skips the empty stretches that occur before a leading fill-in, after a trailing one or
        // between two adjacent ones, so they add neither text nor a Key call.
        if (literal.Length == 0) return;
        // The text keeps the stretch as written, spaces and punctuation included, so the words
        // around a fill-in join up with the right spacing.
        text.Append(literal);
        // Key can return an empty name for a stretch of only spaces and punctuation, such as ", "
        // between {place} and {gap}; that stretch still shows in the text but has no clip to play.
        var name = Key(literal);
        if (name is { Length: > 0 }) clips.Add(name);
    }

    /// <summary>
    /// Works out a clip's name from the words it is spoken from. The same rule
    /// gives the same name whether it is handed trimmed words or the raw
    /// stretch between a comment's fill-ins.
    /// </summary>
    /// <remarks>
    /// The name is the words, lowercased and dashed, with anything a file name
    /// cannot hold turned into a dash. Stretches longer than sixty characters
    /// are cut down and given a code of their own, so the name fits in a file
    /// name and stays unique.
    /// </remarks>
    public static string Key(string words)
    {
        // Worked example: "It's the keirin." lowercases to "it's the keirin.", keeps the letters,
        // and turns the apostrophe, each space and the full stop into single dashes, giving
        // "it-s-the-keirin-" before trimming and "it-s-the-keirin" after.
        var key = new StringBuilder();
        // ToLowerInvariant keeps the name the same whatever the current culture is, so a stretch
        // always maps to one clip name.
        var lower = words.ToLowerInvariant();
        for (int i = 0; i < lower.Length; i++)
        {
            char c = lower[i];
            // Only ASCII letters and digits are kept; accented letters and every other symbol
            // count as separators, just like spaces do.
            if (char.IsAsciiLetterOrDigit(c)) { key.Append(c); continue; }

            // collapse a run of anything else into a single dash
            if (key.Length > 0 && key[^1] != '-') key.Append('-');
        }
        // A dash is only ever added after a kept character, so the name never starts with one, but
        // a trailing separator leaves one dash at the end, which Trim removes. Words with no ASCII
        // letters or digits give an empty name, which callers treat as no clip.
        var inside = key.ToString().Trim('-');
        // Names over sixty characters keep their first 52, drop any dash that cut leaves at the
        // end, and get a dash and the five-digit hash of the whole name, so the result is at most
        // 58 characters. Because the hash covers the full name, two long stretches that start
        // alike still get a suffix from their differing parts.
        return inside.Length > 60 ? (inside[..52].TrimEnd('-')) + "-" + StableHash(inside) : inside;
    }

    /// <summary>
    /// A 32-bit FNV-1a hash rather than string.GetHashCode, which .NET randomizes per process; this
    /// one gives the same digits on every run, so the same long stretch always gets the same clip
    /// name.
    /// </summary>
    static string StableHash(string s)
    {
        // 2166136261 is the 32-bit FNV offset basis, and 16777619 below is the 32-bit FNV prime.
        uint h = 2166136261; // FNV-1a
        // Each UTF-16 char is XORed in as a whole value, not byte by byte, and the multiply wraps
        // around at 2^32 in C#'s default unchecked context.
        foreach (var ch in s) h = (h ^ ch) * 16777619u;
        // Keeps the last five decimal digits of the hash, zero-padded, so the suffix is always
        // exactly five characters; the invariant culture keeps them plain ASCII digits.
        return (h % 100000).ToString("00000", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A time gap between riders, said in seconds ("two seconds", "one point four seconds").</summary>
    public static (string Words, List<string> Phrases) Gap(double seconds)
    {
        // Only the size of the gap is said; whether yellow is ahead or behind comes from which
        // comment was picked, not from this value.
        seconds = Math.Abs(seconds);
        // Rounded to tenths and raised to at least one tenth, so a zero or tiny gap is said as
        // zero point one seconds rather than zero. 1.37 s gives 14 tenths; Math.Round's default
        // rounds halves to even, so 0.25 s gives 2 tenths.
        int tenths = Math.Max(1, (int)Math.Round(seconds * 10));
        // Under ten seconds with a nonzero tenth, the gap is said with one decimal place and uses
        // one of the 90 gap-x-y clips that Clips records. Whole tenths, such as 3.0, and gaps of
        // ten seconds or more fall through to whole seconds.
        if (tenths < 100 && tenths % 10 != 0)
            return (
                $"{NumberWords[tenths / 10]} point {NumberWords[tenths % 10]} seconds",
                new() { $"gap-{tenths / 10}-{tenths % 10}" });
        // Rounds the original seconds again, not the tenths: 12.34 s is 123 tenths and is said as
        // twelve seconds. 0.96 s rounds to ten tenths and to one whole second, so the two
        // roundings agree there and it is said as one second. Gaps of sixty seconds or more are
        // cut to fifty-nine by Seconds.
        return Seconds((int)Math.Round(seconds));
    }

    /// <summary>Seconds said in full ("one second", "twelve seconds").</summary>
    static (string Words, List<string> Phrases) Seconds(int seconds)
    {
        // Clamped to 0..59 to match the sec-0 to sec-59 clips; a gap of 75 seconds is said as
        // fifty-nine seconds.
        seconds = Math.Clamp(seconds, 0, 59);
        // The words and the clip name come from the same clamped value, so they always say the
        // same number.
        return (SecondsWords(seconds), new() { $"sec-{seconds}" });
    }

    /// <summary>
    /// Singular only for exactly one; zero takes the plural, as in zero seconds. Clips uses this
    /// same function, so the recorded words for each sec clip match the text exactly.
    /// </summary>
    static string SecondsWords(int seconds) => seconds == 1 ? "one second" : NumberWords[seconds] + " seconds";

    /// <summary>
    /// Same rule for minutes; Time only calls it with 1 to MaxMinutes, the range of the min clips.
    /// </summary>
    static string MinutesWords(int minutes) => minutes == 1 ? "one minute" : NumberWords[minutes] + " minutes";

    /// <summary>A clock time ("fifty-nine seconds", "two minutes, thirty-two seconds").</summary>
    public static (string Words, List<string> Phrases) Time(double seconds)
    {
        // Caps the clock at twenty minutes fifty-nine seconds, the longest time the min and sec
        // clips can say together; 5000 seconds is read as twenty minutes, fifty-nine seconds.
        seconds = Math.Min(seconds, MaxMinutes * 60 + 59);
        // Whole minutes, truncated rather than rounded; the Min keeps the count inside min-1 to
        // min-20.
        int minutes = Math.Min(MaxMinutes, (int)(seconds / 60));
        // The leftover seconds are rounded, not truncated, so 119.7 s gives 1 minute and a rest of
        // 60 at this point.
        int rest = (int)Math.Round(seconds - minutes * 60);
        // A rest rounded up to 60 carries into the minute: 119.7 s becomes two minutes and zero
        // seconds. This cannot push the count past 20, because at 20 minutes the cap above leaves
        // at most 59 seconds.
        if (rest == 60) { minutes++; rest = 0; }

        // Under a minute only seconds are said: 59.4 s gives fifty-nine seconds and the single
        // clip sec-59, and zero gives zero seconds.
        if (minutes == 0) return Seconds(rest);
        // A whole number of minutes leaves the seconds out: 120 s is said as two minutes, with the
        // single clip min-2.
        if (rest == 0) return (MinutesWords(minutes), new() { $"min-{minutes}" });
        // Otherwise both parts, joined by a comma in the text and played as two clips: 152 s gives
        // two minutes, thirty-two seconds, with min-2 then sec-32.
        return ($"{MinutesWords(minutes)}, {SecondsWords(rest)}",
            new() { $"min-{minutes}", $"sec-{rest}" });
    }

    /// <summary>A lap count ("four laps", "three laps").</summary>
    static (string Words, List<string> Phrases) Laps(int laps)
    {
        // Counts below two are raised to two and those above forty lowered to forty, so every
        // count has a laps clip and the word is always plural.
        laps = Math.Clamp(laps, 2, MaxLaps);
        // For example 7 gives seven laps and the clip laps-7, the same pair Clips records.
        return (NumberWords[laps] + " laps", new() { $"laps-{laps}" });
    }

    /// <summary>A speed ("thirty kilometres an hour").</summary>
    static (string Words, List<string> Phrases) Kmh(double kmh)
    {
        // Rounded to a whole kilometre an hour before clamping, so 47.6 is said as forty-eight; a
        // fractional speed never needs a clip of its own.
        int speed = Math.Clamp((int)Math.Round(kmh), MinKmh, MaxKmh);
        return (NumberWords[speed] + " kilometres an hour", new() { $"kmh-{speed}" });
    }

    /// <summary>The name the commentary gives a jersey colour (the nearest jersey in colour).</summary>
    public static string JerseyName(Color c) => Jerseys
        .MinBy(j => Sq(j.Color.R - c.R) + Sq(j.Color.G - c.G) + Sq(j.Color.B - c.B)).Name;

    /// <summary>
    /// Squares one channel difference; the byte channels are widened to int before subtracting, so
    /// negative differences square correctly, and the largest sum, 3 × 255², stays well inside an
    /// int.
    /// </summary>
    static int Sq(int v) => v * v;

    /// <summary>
    /// JerseyName picks the jersey with the least squared RGB distance: pure red (255, 0, 0) is
    /// 5,625 from red's (230, 50, 50) but 20,500 from orange's (255, 140, 30), so it is named red.
    /// </summary>
    static (string Words, List<string> Phrases) JerseyOf(Color c)
    {
        var name = JerseyName(c);
        // The text and the clip share the jersey name, so jersey-red is said as "the red jersey",
        // the same words Clips records for it. The article is part of the fill-in, which is why
        // templates write {jersey} without a "the" in front.
        return ("the " + name + " jersey", new() { "jersey-" + name });
    }

    /// <summary>
    /// Every clip name a commentary style uses, in a stable order, paired with
    /// the words it is spoken from: each stretch of words between the fill-ins
    /// of its comments, and every number, place and jersey a fill-in can say.
    /// </summary>
    public static List<(string Name, string Words)> Clips(CommentaryStyle style = CommentaryStyle.Classic)
    {
        // Maps name to words; a dictionary, so that stretches repeated across comments, and
        // stretches that differ only in case or punctuation, are listed once.
        var clips = new Dictionary<string, string>();
        // Goes over every version of every comment kind in the style's table, in whatever order
        // the dictionary enumerates them; the sort at the end makes that order irrelevant.
        foreach (var template in LinesFor(style).Values.SelectMany(t => t))
        {
            // Walks each template the way Fill does, literal and then fill-in, but never reads the
            // tags; the fill-in clips come from the loops further down.
            int i = 0;
            while (i < template.Length)
            {
                int open = template.IndexOf('{', i);
                string literal = open < 0 ? template[i..] : template[i..open];
                // The trimmed words are what the clip is recorded from. The name still matches
                // Fill's, which passes the untrimmed stretch, because Key drops leading and
                // trailing non-letters either way; a Key that kept spaces or edge punctuation
                // would break that match.
                string words = literal.Trim();
                var name = Key(words);
                // Stretches of only spaces and punctuation give no name and are skipped. TryAdd
                // keeps the first words seen for a name, so two stretches that differ only in case
                // or punctuation share one clip, recorded from whichever came first.
                if (name is { Length: > 0 }) clips.TryAdd(name, words);

                // No '{' left means the stretch just recorded was the tail of the template.
                if (open < 0) break;
                // Jumps past the fill-in's '}' without reading its tag.
                i = template.IndexOf('}', open) + 1;
            }
        }

        // Every number the comments have a clip for: a time gap, a clock
        // second, a minute, a lap count, a kilometre an hour, a place.
        for (int tenths = 1; tenths < 100; tenths++)
            if (tenths % 10 != 0)
                clips[$"gap-{tenths / 10}-{tenths % 10}"] =
                    NumberWords[tenths / 10] + " point " + NumberWords[tenths % 10] + " seconds";
        // The gap loop above mirrors the decimal form Gap uses, 1 to 99 tenths without whole
        // seconds, which is 90 clips; this loop covers the 0 to 59 that Seconds clamps to, serving
        // both gaps and clock times. These loops assign through the indexer, so a number clip
        // replaces any template stretch that produced the same name.
        for (int sec = 0; sec < 60; sec++) clips[$"sec-{sec}"] = SecondsWords(sec);
        // Minutes start at one, since Time says anything under a minute in seconds only.
        for (int min = 1; min <= MaxMinutes; min++) clips[$"min-{min}"] = MinutesWords(min);
        // Two to MaxLaps, the same range Laps clamps to.
        for (int laps = 2; laps <= MaxLaps; laps++) clips[$"laps-{laps}"] = NumberWords[laps] + " laps";
        // One clip per whole speed from MinKmh to MaxKmh, matching the clamp in Kmh.
        for (int speed = MinKmh; speed <= MaxKmh; speed++) clips[$"kmh-{speed}"] = NumberWords[speed] + " kilometres an hour";
        // Starts at 1 because OrdinalWords[0] is empty and never used, and ends at 9, the same
        // upper clamp Fill uses for {place}.
        for (int place = 1; place < OrdinalWords.Length; place++) clips[$"place-{place}"] = OrdinalWords[place];
        // One clip per entry in Jerseys, in the same "the ... jersey" form JerseyOf produces;
        // JerseyName only returns names from that array, so every {jersey} fill-in has a clip.
        foreach (var (name, _) in Jerseys) clips["jersey-" + name] = "the " + name + " jersey";

        // Sorted by ordinal comparison, so the order depends neither on dictionary enumeration nor
        // on the current culture, and the same style always yields the same list.
        return clips.OrderBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => (kv.Key, kv.Value)).ToList();
    }

    /// <summary>The comment list a commentary style reads from.</summary>
    public static Dictionary<string, string[]> LinesFor(CommentaryStyle style) => style switch
    {
        CommentaryStyle.FriendlyCoach => Friendly,
        CommentaryStyle.ToughCoach => Tough,
        _ => Lines,
    };

    /// <summary>The clip folder a commentary style's voice clips live under ("" for the classic commentator).</summary>
    public static string StyleFolder(CommentaryStyle style) => style switch
    {
        CommentaryStyle.FriendlyCoach => "friendly",
        CommentaryStyle.ToughCoach => "tough",
        _ => "",
    };

    /// <summary>The prefix on a style's clip names ("friendly." / "tough." / "").</summary>
    public static string ClipPrefix(CommentaryStyle style) =>
        StyleFolder(style) is { Length: > 0 } folder ? folder + "." : "";
}
