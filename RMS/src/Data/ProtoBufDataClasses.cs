/*
 * Serializable data records marked for both protobuf-net and DataContract serialization, with the
 * small interfaces they implement. Each record is built through a static Create factory that fills
 * setters private to the class, and Clone rebuilds a copy with the same values, so outside code
 * can read the fields but not change them, apart from TableData's two lock fields. TimePeriod
 * differs: it holds a unit and a duration and computes where repeating periods, laid end to end
 * from a starting point, begin and end. The versioned printer and staff records are obsolete with
 * the error flag set, and the two printer versions convert implicitly into each other.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;

namespace RMS.Data
{
    //common interfaces

    public interface ICloneable<T> where T : ICloneable<T>
    {
        /// <summary>
        /// The self-referencing constraint lets Clone return the implementing record's own type, so
        /// callers need no cast.
        /// </summary>
        T Clone();
    }

    public interface IUniqueID
    {
        ulong ID { get; }
    }

    public interface IComplexID : IUniqueID
    {
        ulong OwnerID { get;  }
    }

    public interface IVersion
    {
        long Version { get; }
    }

    public interface IIDNameAddress : IUniqueID
    {
        /// <summary>
        /// Redeclaring ID hides IUniqueID.ID; one public ulong ID property on an implementing class
        /// satisfies both.
        /// </summary>
        ulong ID { get; }
        string Name { get; }
        string Address { get; }
    }

    public interface IHistorical
    {
        DateTime CreationTime { get; }
        DateTime LastUpdate { get; }
    }

    /// <summary>
    /// Table record whose ID, name, group, state and timestamps are set only through Create, while
    /// Locker and LastLockChanged have public setters so the lock can change on an existing
    /// instance.
    /// </summary>
    [ProtoContract, DataContract]
    public class TableData : IHistorical, IUniqueID, ICloneable<TableData>
    {
        /// <summary>
        /// ProtoMember numbers are the protobuf field tags, here and in every record below;
        /// changing or reusing one makes data serialized under the old tags land in the wrong
        /// member or be dropped.
        /// </summary>
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }

        [ProtoMember(2), DataMember]
        public string Name { get; private set; }

        [ProtoMember(3), DataMember]
        public ulong GroupID { get; private set; }

        [ProtoMember(4), DataMember]
        public TableStates State { get; private set; }

        [ProtoMember(5), DataMember]
        public DateTime CreationTime { get; private set; }

        [ProtoMember(6), DataMember]
        public DateTime LastUpdate { get; private set; }

        [ProtoMember(7), DataMember]
        public string Locker { get; set; }

        [ProtoMember(8), DataMember]
        public DateTime LastLockChanged { get; set; }

        /// <summary>
        /// Private, as in the other records, so outside code creates instances only through Create.
        /// </summary>
        private TableData() { }

        /// <summary>
        /// Locker is left null and LastLockChanged is seeded from lastUpdate, because Create takes
        /// no lock arguments.
        /// </summary>
        public static TableData Create(ulong id, string name, ulong group, TableStates state, DateTime creationTime, DateTime lastUpdate)
        {
            return new TableData
            {
                ID = id,
                Name=name,
                GroupID=group,
                State=state,
                CreationTime=creationTime,
                LastUpdate=lastUpdate,
                LastLockChanged = lastUpdate
            };
        }

        /// <summary>
        /// Builds the copy directly instead of through Create so the lock holder and lock time are
        /// copied too.
        /// </summary>
        public TableData Clone()
        {
            return new TableData
            {
                 ID = ID,
                 Name = Name,
                 GroupID=GroupID,
                 State =State,
                 CreationTime = CreationTime,
                 LastUpdate = LastUpdate,
                 Locker =Locker,
                 LastLockChanged = LastLockChanged
            };
        }
    }

    [ProtoContract, DataContract]
    public class TableGroupData : IHistorical, IUniqueID, ICloneable<TableGroupData>
    {
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }

        [ProtoMember(2), DataMember]
        public string Name { get; private set; }

        [ProtoMember(3), DataMember]
        public bool IsOnlineOnly { get; private set; }

        [ProtoMember(4), DataMember]
        public DateTime CreationTime { get; private set; }

        [ProtoMember(5), DataMember]
        public DateTime LastUpdate { get; private set; }

        private TableGroupData() { }

        public static TableGroupData Create(ulong id, string name, bool online, DateTime creationTime, DateTime lastUpdate)
        {
            return new TableGroupData
            {
                ID=id,
                Name=name,
                IsOnlineOnly=online,
                CreationTime=creationTime,
                LastUpdate=lastUpdate
            };
        }

        /// <summary>
        /// Goes through Create, which takes every member, so the copy keeps all five values.
        /// </summary>
        public TableGroupData Clone()
        {
            return TableGroupData.Create(ID, Name, IsOnlineOnly, CreationTime, LastUpdate);
        }
    }

    /// <summary>
    /// Describes consecutive blocks of Duration units laid end to end from a caller-given starting
    /// point. An instance from the private constructor has Unit Hour and Duration zero, so every
    /// method throws until Duration is set.
    /// </summary>
    [ProtoContract, DataContract]
    public class TimePeriod
    {
        [ProtoMember(1), DataMember]
        public TimeUnits Unit { get; set; }

        [ProtoMember(2), DataMember]
        public double Duration { get; set; }

        /// <summary>
        /// Floors the elapsed time to whole blocks: with Hour, Duration 2, start 00:00 and time
        /// 05:30, 5.5 / 2 = 2.75 floors to 2, so the block starts at 04:00.
        /// </summary>
        public DateTime GetStartOfPeriod(DateTime startingPoint, DateTime timeInPeriod)
        {
            // A zero Duration or a time before the starting point throws
            // InvalidOperationException, as does an undefined Unit.
            if (Duration == 0.0 || timeInPeriod < startingPoint)
                throw new InvalidOperationException();
            switch (Unit)
            {
                case TimeUnits.Hour:
                    return startingPoint.AddHours(Math.Floor((timeInPeriod - startingPoint).TotalHours / Duration) * Duration);
                case TimeUnits.Day:
                    return startingPoint.AddDays(Math.Floor((timeInPeriod - startingPoint).TotalDays / Duration) * Duration);
                case TimeUnits.Week:
                    // A week block is Duration × 7 days: with Duration 1 and 10 days elapsed,
                    // floor(10 / 7) = 1, so the block starts on day 7.
                    return startingPoint.AddDays(Math.Floor((timeInPeriod - startingPoint).TotalDays / Duration / 7.0) * Duration * 7.0);
                case TimeUnits.Month:
                    // Months and years use GetTotalMonthsFrom and GetTotalYearsFrom counts instead
                    // of a TimeSpan, and a Quarter block is Duration × 3 months.
                    return startingPoint.AddMonths(Math.Floor(timeInPeriod.GetTotalMonthsFrom(startingPoint) / Duration) * Duration);
                case TimeUnits.Quarter:
                    return startingPoint.AddMonths(Math.Floor(timeInPeriod.GetTotalMonthsFrom(startingPoint) / Duration / 3.0) * Duration * 3.0);
                case TimeUnits.Year:
                    return startingPoint.AddYears(Math.Floor(timeInPeriod.GetTotalYearsFrom(startingPoint) / Duration) * Duration);
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Adds one block before flooring, so it returns the next boundary: the 05:30 example gives
        /// floor(2.75 + 1) = 3, i.e. 06:00, and a time exactly at 04:00 gives start 04:00 and end
        /// 06:00.
        /// </summary>
        public DateTime GetEndOfPeriod(DateTime startingPoint, DateTime timeInPeriod)
        {
            if (Duration == 0.0 || timeInPeriod < startingPoint)
                throw new InvalidOperationException();
            switch (Unit)
            {
                case TimeUnits.Hour:
                    return startingPoint.AddHours(Math.Floor((timeInPeriod - startingPoint).TotalHours / Duration + 1.0) * Duration);
                case TimeUnits.Day:
                    return startingPoint.AddDays(Math.Floor((timeInPeriod - startingPoint).TotalDays / Duration + 1.0) * Duration);
                case TimeUnits.Week:
                    return startingPoint.AddDays(Math.Floor((timeInPeriod - startingPoint).TotalDays / Duration / 7.0 + 1.0) * Duration * 7.0);
                case TimeUnits.Month:
                    return startingPoint.AddMonths(Math.Floor(timeInPeriod.GetTotalMonthsFrom(startingPoint) / Duration + 1.0) * Duration);
                case TimeUnits.Quarter:
                    return startingPoint.AddMonths(Math.Floor(timeInPeriod.GetTotalMonthsFrom(startingPoint) / Duration / 3.0 + 1.0) * Duration * 3.0);
                case TimeUnits.Year:
                    return startingPoint.AddYears(Math.Floor(timeInPeriod.GetTotalYearsFrom(startingPoint) / Duration + 1.0) * Duration);
                default:
                    throw new InvalidOperationException();
            }
        }

        private TimePeriod() { }

        /// <summary>
        /// Month, Quarter and Year blocks can differ in length because AddMonths and AddYears
        /// follow the calendar, so the span depends on which block timeInPeriod falls in.
        /// </summary>
        public TimeSpan GetPeriodDuration(DateTime startingPoint, DateTime timeInPeriod)
        {
            return GetEndOfPeriod(startingPoint, timeInPeriod) - GetStartOfPeriod(startingPoint, timeInPeriod);
        }

        /// <summary>
        /// Counts blocks from the first boundary at or after from up to to: with Day, Duration 1,
        /// from day 1 10:00 and to day 4 00:00, from moves to day 2 00:00 and the result is 2.0.
        /// </summary>
        public double GetTotalPeriods(DateTime startingPoint, DateTime from, DateTime to)
        {
            DateTime startOfPeriod = GetStartOfPeriod(startingPoint, from);
            // A from that lies inside a block is pushed to that block's end, so the partial block
            // before it is not counted.
            from = startOfPeriod < from ? GetEndOfPeriod(startingPoint, from) : startOfPeriod;
            // Zero when nothing remains; a to that is not on a boundary gives a fractional count,
            // e.g. day 4 12:00 in the example above gives 2.5.
            return from >= to ? 0.0 : GetTotalPeriodsInTwoPoints(from, to);
        }

        /// <summary>
        /// Returns fractional blocks; a now before old would give a negative result, which
        /// GetTotalPeriods avoids by calling this only when from &lt; to.
        /// </summary>
        private double GetTotalPeriodsInTwoPoints(DateTime old, DateTime now)
        {
            switch (Unit)
            {
                case TimeUnits.Hour:
                    return (now - old).TotalHours / Duration;
                case TimeUnits.Day:
                    return (now - old).TotalDays / Duration;
                case TimeUnits.Week:
                    return (now - old).TotalDays / Duration / 7.0;
                case TimeUnits.Month:
                    return now.GetTotalMonthsFrom(old) / Duration;
                case TimeUnits.Quarter:
                    return now.GetTotalMonthsFrom(old) / Duration / 3.0;
                case TimeUnits.Year:
                    return now.GetTotalYearsFrom(old) / Duration;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Duration isn't checked here, so a zero value fails only when one of the period methods
        /// is called.
        /// </summary>
        public TimePeriod(double duration, TimeUnits unit)
        {
            this.Duration = duration;
            this.Unit = unit;
        }
    }

    [ProtoContract, DataContract]
    public class UnitData : IUniqueID, IHistorical, ICloneable<UnitData>
    {
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }

        [ProtoMember(2), DataMember]
        public ulong GroupID { get; private set; }

        [ProtoMember(3), DataMember]
        public string Name { get; private set; }

        [ProtoMember(4), DataMember]
        public string FormatString { get; private set; }

        [ProtoMember(5), DataMember]
        public decimal Conversion { get; private set; }

        [ProtoMember(6), DataMember]
        public DateTime CreationTime { get; private set; }

        [ProtoMember(7), DataMember]
        public DateTime LastUpdate { get; private set; }

        private UnitData() { }

        public static UnitData Create(ulong id, ulong groupID, string name, string formatString, decimal conversion, DateTime creationTime, DateTime lastUpdate)
        {
            return new UnitData
            {
                ID=id,
                GroupID = groupID,
                Name=name,
                FormatString=formatString,
                Conversion=conversion,
                CreationTime=creationTime,
                LastUpdate=lastUpdate
            };
        }

        public UnitData Clone()
        {
            return UnitData.Create(ID, GroupID, Name, FormatString, Conversion, CreationTime, LastUpdate);
        }

        /// <summary>
        /// Explicit cast to the ID, with null mapping to 0 instead of throwing.
        /// </summary>
        public static explicit operator ulong(UnitData unit)
        {
            return unit == null ? 0UL : unit.ID;
        }
    }

    [ProtoContract, DataContract]
    public class UnitGroupData : IHistorical, IUniqueID, ICloneable<UnitGroupData>
    {
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }

        [ProtoMember(2), DataMember]
        public string Name { get; private set; }

        [ProtoMember(3), DataMember]
        public string DefaultUnitName { get; private set; }

        [ProtoMember(4), DataMember]
        public string DefaultUnitFormatString { get; private set; }

        [ProtoMember(5), DataMember]
        public DateTime CreationTime { get; private set; }

        [ProtoMember(6), DataMember]
        public DateTime LastUpdate { get; private set; }

        public static UnitGroupData Create(ulong id, string name, string defaultUnitName, string defaultUnitFormatString, DateTime creationTime, DateTime lastUpdate)
        {
            return new UnitGroupData
            {
                ID = id,
                Name = name,
                CreationTime = creationTime,
                LastUpdate = lastUpdate,
                DefaultUnitName = defaultUnitName,
                DefaultUnitFormatString = defaultUnitFormatString
            };
        }

        public UnitGroupData Clone()
        {
            return UnitGroupData.Create(ID, Name, DefaultUnitName, DefaultUnitFormatString, CreationTime, LastUpdate);
        }

        private UnitGroupData() { }
    }

    #region v2.5.1003
    /// <summary>
    /// Obsolete with the error flag true, so referencing this type outside an obsolete context
    /// fails to compile; it holds a single GroupID where the later printer record holds an array.
    /// </summary>
    [ProtoContract, DataContract, Obsolete("This class is deprecated. Use PrinterData instead.", true)]
    public class PrinterData_2_5_1003 : IUniqueID, IHistorical, ICloneable<PrinterData_2_5_1003>
    {
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }

        [ProtoMember(2), DataMember]
        public string Name { get; private set; }

        [ProtoMember(3), DataMember]
        public ulong GroupID { get; private set; }

        [ProtoMember(4), DataMember]
        public bool IsDefault { get; private set; }

        [ProtoMember(5), DataMember]
        public uint PaperWidth { get; private set; }

        [ProtoMember(6), DataMember]
        public DateTime CreationTime { get; private set; }

        [ProtoMember(7), DataMember]
        public DateTime LastUpdate { get; private set; }

        private PrinterData_2_5_1003() { }

        public static PrinterData_2_5_1003 Create(ulong id, string name, ulong groupID, uint paperWidth, bool isDefault, DateTime creationTime, DateTime lastUpdate)
        {
            return new PrinterData_2_5_1003
            {
                ID = id,
                Name = name,
                PaperWidth = paperWidth,
                GroupID = groupID,
                IsDefault = isDefault,
                CreationTime = creationTime,
                LastUpdate = lastUpdate
            };
        }

        public PrinterData_2_5_1003 Clone()
        {
            return PrinterData_2_5_1003.Create(ID, Name, GroupID, PaperWidth, IsDefault, CreationTime, LastUpdate);
        }

        /// <summary>
        /// Widens the single GroupID to a one-element array, so this direction loses nothing.
        /// </summary>
        public static implicit operator PrinterData_5_1_1014(PrinterData_2_5_1003 data)
        {
            return PrinterData_5_1_1014.Create(data.ID, data.Name, new ulong[] { data.GroupID }, data.PaperWidth, data.IsDefault, data.CreationTime, data.LastUpdate);
        }

        /// <summary>
        /// Narrows to the first group only, or 0 when GroupIDs is null or empty: {3, 7} becomes 3,
        /// and 7 is dropped.
        /// </summary>
        public static implicit operator PrinterData_2_5_1003(PrinterData_5_1_1014 data)
        {
            return PrinterData_2_5_1003.Create(data.ID, data.Name, (data.GroupIDs == null || data.GroupIDs.Length == 0) ? 0UL : data.GroupIDs[0], data.PaperWidth, data.IsDefault, data.CreationTime, data.LastUpdate);
        }
    }
    #endregion

    #region v5.1.1014
    /// <summary>
    /// Obsolete with the error flag set, like the older printer record; GroupIDs can list several
    /// groups for one printer.
    /// </summary>
    [ProtoContract, DataContract, Obsolete("This class is deprecated. Use PrinterData instead.", true)]
    public class PrinterData_5_1_1014 : IUniqueID, IHistorical, ICloneable<PrinterData_5_1_1014>
    {
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }

        [ProtoMember(2), DataMember]
        public string Name { get; private set; }

        [ProtoMember(3), DataMember]
        public ulong[] GroupIDs { get; private set; }

        [ProtoMember(4), DataMember]
        public bool IsDefault { get; private set; }

        [ProtoMember(5), DataMember]
        public uint PaperWidth { get; private set; }

        [ProtoMember(6), DataMember]
        public DateTime CreationTime { get; private set; }

        [ProtoMember(7), DataMember]
        public DateTime LastUpdate { get; private set; }

        private PrinterData_5_1_1014() { }

        public static PrinterData_5_1_1014 Create(ulong id, string name, ulong[] groupIDs, uint paperWidth, bool isDefault, DateTime creationTime, DateTime lastUpdate)
        {
            return new PrinterData_5_1_1014
            {
                ID=id,
                Name=name,
                PaperWidth=paperWidth,
                GroupIDs=groupIDs,
                IsDefault=isDefault,
                CreationTime=creationTime,
                LastUpdate=lastUpdate
            };
        }

        /// <summary>
        /// Passes the same GroupIDs array to Create, so the original and the clone share one array
        /// and an element change through either shows in both.
        /// </summary>
        public PrinterData_5_1_1014 Clone()
        {
            return PrinterData_5_1_1014.Create(ID, Name, GroupIDs, PaperWidth, IsDefault, CreationTime, LastUpdate);
        }
    }
    #endregion

    #region v4.0.1002
    /// <summary>
    /// Obsolete staff record with the error flag set; Permissions holds a StaffPermissions bit mask
    /// as one combined value.
    /// </summary>
    [ProtoContract, DataContract, Obsolete("This class is deprecated, use StaffData instead.", true)]
    public class StaffData_4_0_1002 : IHistorical, IUniqueID, ICloneable<StaffData_4_0_1002>
    {
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }

        [ProtoMember(2), DataMember]
        public string Name { get; private set; }

        [ProtoMember(3), DataMember]
        public string Password { get; private set; }

        [ProtoMember(4), DataMember]
        public StaffPermissions Permissions { get; private set; }

        [ProtoMember(5), DataMember]
        public DateTime CreationTime { get; private set; }

        [ProtoMember(6), DataMember]
        public DateTime LastUpdate { get; private set; }

        private StaffData_4_0_1002() { }

        public static StaffData_4_0_1002 Create(ulong id, string name, string password, StaffPermissions permissions, DateTime creationTime, DateTime lastUpdate)
        {
            return new StaffData_4_0_1002
            {
                ID = id,
                Name = name,
                Password = password,
                Permissions = permissions,
                CreationTime = creationTime,
                LastUpdate = lastUpdate
            };
        }

        public StaffData_4_0_1002 Clone()
        {
            // Copies all six members through Create.
            return StaffData_4_0_1002.Create(ID, Name, Password, Permissions, CreationTime, LastUpdate);
        }
    }
    #endregion
}
