/*
 * Holds the 128-bit UUIDs of the standard GATT services and characteristics the trainers expose,
 * each built from its 16-bit number through Ble.Uuid16. A lookup table maps those and other known
 * UUIDs to names for the connection log. NameOf reads that table and yields an empty string for
 * anything not in it.
 */
using System;
using System.Collections.Generic;

namespace PelveRen.Protocol;

/// <summary>
/// The standard GATT services and characteristics used by the trainers, plus display names
/// for the connection log.
/// </summary>
public static class GattUuids
{
    /// <summary>Display name for a UUID, or an empty string if it is unknown.</summary>
    public static string NameOf(Guid uuid)
        => Names.TryGetValue(uuid, out var name) ? name : "";

    /// <summary>
    /// Fitness Machine Service and its characteristics; for example 0x1826 expands to
    /// 00001826-0000-1000-8000-00805f9b34fb.
    /// </summary>
    public static readonly Guid FtmsService = Ble.Uuid16(0x1826);
    public static readonly Guid FtmsFeature = Ble.Uuid16(0x2ACC);
    public static readonly Guid IndoorBikeData = Ble.Uuid16(0x2AD2);
    public static readonly Guid TrainingStatus = Ble.Uuid16(0x2AD3);
    public static readonly Guid SupportedResistanceRange = Ble.Uuid16(0x2AD6);
    public static readonly Guid SupportedPowerRange = Ble.Uuid16(0x2AD8);
    public static readonly Guid FtmsControlPoint = Ble.Uuid16(0x2AD9);
    public static readonly Guid FtmsStatus = Ble.Uuid16(0x2ADA);

    /// <summary>
    /// Cycling Power Service and the measurement characteristic whose notifications
    /// CyclingPowerMeasurement.Parse decodes.
    /// </summary>
    public static readonly Guid CyclingPowerService = Ble.Uuid16(0x1818);
    public static readonly Guid CyclingPowerMeasurement = Ble.Uuid16(0x2A63);

    /// <summary>
    /// Heart rate service and the measurement characteristic whose value HeartRateData.Parse turns
    /// into BPM.
    /// </summary>
    public static readonly Guid HeartRateService = Ble.Uuid16(0x180D);
    public static readonly Guid HeartRateMeasurement = Ble.Uuid16(0x2A37);

    /// <summary>
    /// Only the service UUIDs are held as fields here; their characteristics appear just as table
    /// entries.
    /// </summary>
    public static readonly Guid DeviceInfoService = Ble.Uuid16(0x180A);
    public static readonly Guid BatteryService = Ble.Uuid16(0x180F);

    /// <summary>
    /// This must stay below the Guid fields, since static initializers run in text order and a
    /// field not yet set would still be Guid.Empty here. The indexer initializer overwrites on a
    /// repeated key instead of throwing, so a duplicate UUID silently keeps only its last name. The
    /// table is public and mutable, so entries added at runtime also show up in NameOf.
    /// </summary>
    public static readonly Dictionary<Guid, string> Names = new()
    {
        [FtmsService] = "Fitness Machine Service",
        [FtmsFeature] = "FTMS Feature",
        [IndoorBikeData] = "Indoor Bike Data",
        [TrainingStatus] = "Training Status",
        [SupportedResistanceRange] = "Supported Resistance Level Range",
        [SupportedPowerRange] = "Supported Power Range",
        [FtmsControlPoint] = "FTMS Control Point",
        [FtmsStatus] = "Fitness Machine Status",
        [CyclingPowerService] = "Cycling Power Service",
        [CyclingPowerMeasurement] = "Cycling Power Measurement",
        [Ble.Uuid16(0x2A65)] = "Cycling Power Feature",
        [Ble.Uuid16(0x2A5D)] = "Sensor Location",
        [Ble.Uuid16(0x2A66)] = "Cycling Power Control Point",
        [Ble.Uuid16(0x1816)] = "Cycling Speed and Cadence Service",
        [Ble.Uuid16(0x2A5B)] = "CSC Measurement",
        [DeviceInfoService] = "Device Information",
        [Ble.Uuid16(0x2A29)] = "Manufacturer Name",
        [Ble.Uuid16(0x2A24)] = "Model Number",
        [Ble.Uuid16(0x2A25)] = "Serial Number",
        [Ble.Uuid16(0x2A26)] = "Firmware Revision",
        [Ble.Uuid16(0x2A27)] = "Hardware Revision",
        [Ble.Uuid16(0x2A28)] = "Software Revision",
        [BatteryService] = "Battery Service",
        [Ble.Uuid16(0x2A19)] = "Battery Level",
        [Ble.Uuid16(0x1800)] = "Generic Access",
        [Ble.Uuid16(0x1801)] = "Generic Attribute",
        [Ble.Uuid16(0x2A00)] = "Device Name",
        [Ble.Uuid16(0x2A01)] = "Appearance",
        [Ble.Uuid16(0x2A05)] = "Service Changed",
        [HeartRateService] = "Heart Rate Service",
        [HeartRateMeasurement] = "Heart Rate Measurement",
        [ZwiftUuids.RideService] = "Zwift service (FC82)",
        [ZwiftUuids.LegacyService] = "Zwift service (legacy)",
        [ZwiftUuids.Async] = "Zwift async (notify)",
        [ZwiftUuids.SyncRx] = "Zwift sync RX (write)",
        [ZwiftUuids.SyncTx] = "Zwift sync TX (indicate)",
        [new Guid("a026ee0b-0a7d-4ab3-97fa-f1500f9feb8b")] = "Wahoo trainer control (legacy)",
    };
}
