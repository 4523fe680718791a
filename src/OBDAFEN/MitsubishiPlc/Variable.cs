/*
 * Models one PLC tag: its device, start address, bit address, data type, string format, element
 * count and current value, kept in rawValue as a typed array or a string. The comma-separated text
 * form is read by the string constructor and written in the same field order by ToString. The
 * Value getter turns rawValue into comma-separated text. The Value setter parses through
 * ParseValue, which reports bad input in ErrMsg instead of throwing. Equals compares only the
 * stored values, Clone copies the value arrays, and SizeInBytes derives a byte count from Type and
 * Size.
 */
using System;
using System.Globalization;
using System.Linq;

namespace OBDAFEN.MitsubishiPlc
{
    /// <summary>
    /// Serializers that honour this attribute write every field, including the internal ones
    /// declared further down.
    /// </summary>
    [Serializable]
    public class Variable
    {
        /// <summary>
        /// Bit is 0, so a tag whose type was never parsed reads as Bit. Unknown has no case in
        /// Value, Equals, ParseValue or SizeInBytes, so it yields "", false, null and 1 there.
        /// </summary>
        public enum DataType { Bit = 0, Byte, Int16, UInt16, Int32, UInt32, Float, Double, String, Unknown }
        /// <summary>
        /// Stored, copied and written by ToString, but no method in this class reads it to change
        /// behaviour.
        /// </summary>
        public enum StringFormat { NONE = 0, UNICODE, ASCII}
        public enum AccessRight { ReadOnly = 0, Writable }
        /// <summary>
        /// Holds the last error from the Value setter, prefixed with Name; an empty string means
        /// the last parse succeeded.
        /// </summary>
        private string m_errMsg;
        private string m_name;
        private string m_desc;
        private string m_device;
        private DataType m_type;
        private int m_startAddr;
        private byte m_bitAddr;
        private StringFormat m_strType;
        /// <summary>
        /// For numeric and Byte types this is the element count used by SizeInBytes. For String it
        /// is the maximum character count that ParseValue keeps.
        /// </summary>
        private int m_size;

        public string ErrMsg
        {
            get { return m_errMsg; }
            set { m_errMsg = value; }
        }
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public string Desc
        {
            get { return m_desc; }
            set { m_desc = value; }
        }
        public string Device
        {
            get { return m_device; }
            set { m_device = value; }
        }
        public DataType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        public int StartAddr
        {
            get { return m_startAddr; }
            set { m_startAddr = value; }
        }
        public byte BitAddr
        {
            get { return m_bitAddr; }
            set { m_bitAddr = value; }
        }
        public StringFormat StringType
        {
            get { return m_strType; }
            set { m_strType = value; }
        }
        public int Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        /// <summary>
        /// Null means no value. ParseValue stores an array of the element type for every non-string
        /// type, even for a single element, and a string for String. The getter and Equals also
        /// accept a single boxed value of that type.
        /// </summary>
        internal object rawValue;
        internal int flags;
        internal string remark;
        internal int sequence;

        public string Value
        {
            get
            {
                // Each element is appended with a leading comma, and the final Substring(1) drops
                // the first one. For example, short[] {1, -2} builds ",1,-2" and returns "1,-2".
                string msg = "";
                // No value gives "" for every type, including String.
                if (rawValue == null)
                    return msg;
                switch (Type)
                {
                    case DataType.Bit:
                        {
                            if (rawValue is Array)
                            {
                                // The as cast gives null when the stored array has another element
                                // type, for example after Type was changed, and the getter then
                                // returns "".
                                bool[] brr = rawValue as bool[];
                                if (brr != null)
                                {
                                    for (int i = 0; i < brr.Length; ++i)
                                        msg += "," + brr[i].ToString();
                                }
                            }
                            else
                                msg += "," + rawValue.ToString();
                        }
                        break;
                    case DataType.Byte:
                        {
                            // A single stored value is unboxed with (byte). That succeeds only for
                            // a boxed byte; any other boxed type throws InvalidCastException.
                            if (rawValue is Array)
                            {
                                byte[] barr = rawValue as byte[];
                                if (barr != null)
                                {
                                    for (int i = 0; i < barr.Length; ++i)
                                        msg += "," + barr[i].ToString();
                                }
                            }
                            else
                                msg += "," + ((byte)rawValue).ToString();
                        }
                        break;
                    case DataType.Int16:
                        {
                            // Like Byte, a single value must be a boxed short for this unboxing
                            // cast to succeed.
                            if (rawValue is Array)
                            {
                                short[] arr = rawValue as short[];
                                if (arr != null)
                                {
                                    for (int i = 0; i < arr.Length; ++i)
                                        msg += "," + arr[i].ToString();
                                }
                            }
                            else
                                msg += "," + ((short)rawValue).ToString();
                        }
                        break;
                    case DataType.Int32:
                        {
                            if (rawValue is Array)
                            {
                                int[] arr = rawValue as int[];
                                if (arr != null)
                                {
                                    for (int i = 0; i < arr.Length; ++i)
                                        msg += "," + arr[i].ToString();
                                }
                            }
                            else
                                msg += "," + rawValue.ToString();
                        }
                        break;
                    case DataType.UInt16:
                        {
                            if (rawValue is Array)
                            {
                                ushort[] arr = rawValue as ushort[];
                                for (int i = 0; i < arr.Length; ++i)
                                    msg += "," + arr[i].ToString();
                            }
                            else
                                msg += "," + rawValue.ToString();
                        }
                        break;
                    case DataType.UInt32:
                        {
                            if (rawValue is Array)
                            {
                                uint[] arr = rawValue as uint[];
                                for (int i = 0; i < arr.Length; ++i)
                                    msg += "," + arr[i].ToString();
                            }
                            else
                                msg += "," + rawValue.ToString();
                        }
                        break;
                    case DataType.Float:
                        {
                            if (rawValue is Array)
                            {
                                float[] arr = rawValue as float[];
                                for (int i = 0; i < arr.Length; ++i)
                                    msg += "," + arr[i].ToString(CultureInfo.InvariantCulture);
                            }
                            else
                                msg += "," + Convert.ToString(rawValue, CultureInfo.InvariantCulture);
                        }
                        break;
                    case DataType.Double:
                        {
                            if (rawValue is Array)
                            {
                                double[] arr = rawValue as double[];
                                for (int i = 0; i < arr.Length; ++i)
                                    msg += "," + arr[i].ToString(CultureInfo.InvariantCulture);
                            }
                            else
                                msg += "," + Convert.ToString(rawValue, CultureInfo.InvariantCulture);
                        }
                        break;
                    case DataType.String:
                        // The string is returned as stored, so it skips the leading-comma trimming
                        // at the end.
                        return rawValue as string;
                }
                return msg.Length > 0 ? msg.Substring(1) : "";
            }
            set
            {
                // ErrMsg is cleared first so that the check below sees only errors from this
                // parse. rawValue is replaced even when parsing fails. For example, Name "Speed",
                // Type Int16 and input "1,x" store {1, 0} and set ErrMsg to "Speed: Invalid int16
                // value: 1,x".
                ErrMsg = "";
                rawValue = ParseValue(value);
                if (ErrMsg.Length > 0)
                    ErrMsg = Name + ": " + ErrMsg;
            }
        }
        public override bool Equals(object var)
        {
            if (ReferenceEquals(this, var))
                return true;

            Variable v2 = var as Variable;
            // Only the stored values are compared, chosen by this tag's Type. Device, address and
            // Name are ignored. Two tags with no value are equal, so a failed read of a tag that
            // has none reports no change. A tag with no value never equals one with a value, and
            // values of different types are never equal.
            if (v2 == null || v2.rawValue == null || rawValue == null || rawValue.GetType() != v2.rawValue.GetType())
                return v2 != null && v2.rawValue == null && rawValue == null;

            // The runtime types were already checked to match, so the casts below succeed whenever
            // this tag's Type agrees with the type of its stored value.
            switch (Type)
            {
                case DataType.Bit:
                    {
                        if (rawValue is Array)
                        {
                            var arr1 = rawValue as bool[];
                            var arr2 = v2.rawValue as bool[];
                            // SequenceEqual is true only when both arrays have the same length and
                            // equal elements in the same order.
                            return arr1.SequenceEqual(arr2);
                        }
                        else
                            return ((bool)rawValue).Equals((bool)v2.rawValue);
                    }
                case DataType.Byte:
                    {
                        if (rawValue is Array)
                        {
                            var arr1 = rawValue as byte[];
                            var arr2 = v2.rawValue as byte[];
                            return arr1.SequenceEqual(arr2);
                        }
                        else
                            return ((byte)rawValue).Equals((byte)v2.rawValue);
                    }
                case DataType.Int16:
                    {
                        if (rawValue is Array)
                        {
                            var arr1 = rawValue as short[];
                            var arr2 = v2.rawValue as short[];
                            return arr1.SequenceEqual(arr2);
                        }
                        else
                            return ((short)rawValue).Equals((short)v2.rawValue);
                    }
                case DataType.Int32:
                    {
                        if (rawValue is Array)
                        {
                            var arr1 = rawValue as int[];
                            var arr2 = v2.rawValue as int[];
                            return arr1.SequenceEqual(arr2);
                        }
                        else
                            return ((int)rawValue).Equals((int)v2.rawValue);
                    }
                case DataType.UInt16:
                    {
                        if (rawValue is Array)
                        {
                            var arr1 = rawValue as ushort[];
                            var arr2 = v2.rawValue as ushort[];
                            return arr1.SequenceEqual(arr2);
                        }
                        else
                            return ((ushort)rawValue).Equals((ushort)v2.rawValue);
                    }
                case DataType.UInt32:
                    {
                        if (rawValue is Array)
                        {
                            var arr1 = rawValue as uint[];
                            var arr2 = v2.rawValue as uint[];
                            return arr1.SequenceEqual(arr2);
                        }
                        else
                            return ((uint)rawValue).Equals((uint)v2.rawValue);
                    }
                case DataType.Float:
                    {
                        if (rawValue is Array)
                        {
                            var arr1 = rawValue as float[];
                            var arr2 = v2.rawValue as float[];
                            // The default float comparer treats NaN as equal to NaN, both here and
                            // in the single-value Equals below.
                            return arr1.SequenceEqual(arr2);
                        }
                        else
                            return ((float)rawValue).Equals((float)v2.rawValue);
                    }
                case DataType.Double:
                    {
                        if (rawValue is Array)
                        {
                            var arr1 = rawValue as double[];
                            var arr2 = v2.rawValue as double[];
                            return arr1.SequenceEqual(arr2);
                        }
                        else
                            return ((double)rawValue).Equals((double)v2.rawValue);
                    }
                case DataType.String:
                    return (rawValue as string) == (v2.rawValue as string);
            }
            // Unknown, or any value not on a case above, is never equal once both values are
            // non-null.
            return false;
        }
        /// <summary>
        /// The expected text is "Device,StartAddr,Name,Type,StringType,BitAddr,Size" with an
        /// optional eighth Value field. With fewer than seven fields the object keeps only the
        /// reset defaults: Device and Name stay null, Type is Bit and Size is 0.
        /// </summary>
        public Variable(string value)
        {
            rawValue = null;
            flags = 0;
            remark = "";
            sequence = 0;
            ErrMsg = "";

            string[] values = value.Split(',');
            if (values.Length < 7)
                return;

            // Device is trimmed and upper-cased, while Name is kept exactly as given, spaces
            // included.
            Device = values[0].Trim().ToUpper();
            // Convert.ToInt32 here and Convert.ToByte for BitAddr throw FormatException on text
            // that is not a number. The Type, StringType and Size fields use TryParse and keep
            // their defaults instead.
            StartAddr = Convert.ToInt32(values[1]);
            Name = values[2];
            DataType t = DataType.UInt16;
            // Enum.TryParse matches names case-sensitively and also accepts numeric text, so "2"
            // gives Int16. On failure Type stays at its current value, Bit.
            if (Enum.TryParse(values[3], out t))
                Type = t;
            StringFormat str = StringFormat.NONE;
            if (Enum.TryParse(values[4], out str))
                StringType = str;
            BitAddr = Convert.ToByte(values[5]);
            int sz = 0;
            if (Int32.TryParse(values[6], out sz))
                Size = sz;
            // The value is parsed last because ParseValue depends on Type and Size, which are set
            // above. Only the eighth field becomes the value, and any fields after it are not
            // read.
            if (values.Length > 7 && values[7].Length > 0)
                Value = values[7];
        }
        /// <summary>
        /// Copies the layout fields and the rawValue reference, so both objects share one value
        /// array. Desc, ErrMsg, flags, remark and sequence are not taken from the source. Clone is
        /// the method that copies the array.
        /// </summary>
        public Variable(Variable var)
        {
            rawValue = null;
            flags = 0;
            remark = "";
            sequence = 0;
            ErrMsg = "";

            Device = var.Device;
            StartAddr = var.StartAddr;
            Name = var.Name;
            Type = var.Type;
            StringType = var.StringType;
            BitAddr = var.BitAddr;
            Size = var.Size;
            rawValue = var.rawValue;
        }
        public Variable Clone()
        {
            // MemberwiseClone copies every field, including ErrMsg, Desc, flags, remark and
            // sequence. The value array is then cloned so that changing the copy's elements leaves
            // the original's unchanged. A string value needs no copy.
            Variable copy = (Variable)MemberwiseClone();
            Array arr = rawValue as Array;
            if (arr != null)
                copy.rawValue = arr.Clone();
            return copy;
        }
        public override string ToString()
        {
            // The field order matches the string constructor. Type and StringType are written by
            // enum name, which Enum.TryParse reads back. Desc is not written.
            return Device + "," + StartAddr + "," + Name + "," + Type + "," + StringType + "," + BitAddr + "," + Size + "," + Value;
        }

        /// <summary>
        /// Bit counts as 1 byte whatever Size is. Byte counts Size bytes, and the other numeric
        /// types count Size times the element width; for example, Int32 with Size 3 gives 12.
        /// String counts the stored length plus 2, or Size plus 2 when no string is stored, so
        /// "ABC" gives 5. Unknown falls through with the initial 1.
        /// </summary>
        public int SizeInBytes()
        {
            int byteSize = 1;
            switch (Type)
            {
                case DataType.Bit:
                    byteSize = 1;
                    break;
                case DataType.Byte:
                    byteSize = Size;
                    break;
                case DataType.Int16:
                    byteSize = Size * sizeof(short);
                    break;
                case DataType.UInt16:
                    byteSize = Size * sizeof(ushort);
                    break;
                case DataType.Int32:
                    byteSize = Size * sizeof(Int32);
                    break;
                case DataType.UInt32:
                    byteSize = Size * sizeof(uint);
                    break;
                case DataType.Float:
                    byteSize = Size * sizeof(float);
                    break;
                case DataType.Double:
                    byteSize = Size * sizeof(double);
                    break;
                case DataType.String:
                    string str = rawValue as string;
                    if (str != null)
                        byteSize = str.Length + 2;
                    else
                        byteSize = Size + 2;
                    break;
            }
            return byteSize;
        }
        /// <summary>
        /// Returns a new value without storing it; the Value setter stores it. Each non-string type
        /// splits the input on ',' into one element per field, so "" becomes one empty field that
        /// fails to parse.
        /// </summary>
        internal object ParseValue(string v)
        {
            object value = null;
            string[] sVals;
            // Unknown has no case here, so it returns null and leaves ErrMsg empty.
            switch (Type)
            {
                case DataType.Bit:
                    sVals = v.Split(',');
                    bool[] bVals = new bool[sVals.Length];
                    for (int i = 0; i < sVals.Length; ++i)
                    {
                        // Matching ignores case and accepts only "t", "true", "f" and "false".
                        // Surrounding spaces are not trimmed, so " true" is rejected.
                        switch (sVals[i].ToLower())
                        {
                            case "f":
                            case "false":
                                {
                                    bVals[i] = false;
                                }
                                break;
                            case "t":
                            case "true":
                                {
                                    bVals[i] = true;
                                }
                                break;
                            default:
                                // The loop keeps going after a bad entry, so that entry stays
                                // false and later entries are still parsed.
                                ErrMsg = "Invalid boolean value: " + v;
                                break;
                        }
                    }
                    value = bVals;
                    break;
                case DataType.Byte:
                    sVals = v.Split(',');
                    byte[] u8Vals = new byte[sVals.Length];
                    for (int i = 0; i < sVals.Length; ++i)
                    {
                        byte sv;
                        // The integer TryParse overloads use the current culture with integer
                        // style, which permits surrounding whitespace and a leading sign. At the
                        // first bad entry the loop breaks, and that entry and all later ones stay
                        // 0.
                        if (Byte.TryParse(sVals[i], out sv))
                            u8Vals[i] = sv;
                        else
                        {
                            ErrMsg = "Invalid byte value: " + v;
                            break;
                        }
                    }
                    value = u8Vals;
                    break;
                case DataType.Int16:
                    sVals = v.Split(',');
                    short[] h16Vals = new short[sVals.Length];
                    for (int i = 0; i < sVals.Length; ++i)
                    {
                        short sv;
                        if (Int16.TryParse(sVals[i], out sv))
                            h16Vals[i] = sv;
                        else
                        {
                            ErrMsg = "Invalid int16 value: " + v;
                            break;
                        }
                    }
                    value = h16Vals;
                    break;
                case DataType.UInt16:
                    sVals = v.Split(',');
                    ushort[] u16Vals = new ushort[sVals.Length];
                    for (int i = 0; i < sVals.Length; ++i)
                    {
                        ushort sv;
                        if (UInt16.TryParse(sVals[i], out sv))
                            u16Vals[i] = sv;
                        else
                        {
                            ErrMsg = "Invalid uint16 value";
                            break;
                        }
                    }
                    value = u16Vals;
                    break;
                case DataType.Int32:
                    sVals = v.Split(',');
                    int[] i32Vals = new int[sVals.Length];
                    for (int i = 0; i < sVals.Length; ++i)
                    {
                        int sv;
                        if (Int32.TryParse(sVals[i], out sv))
                            i32Vals[i] = sv;
                        else
                        {
                            ErrMsg = "Invalid int32 value: " + v;
                            break;
                        }
                    }
                    value = i32Vals;
                    break;
                case DataType.UInt32:
                    sVals = v.Split(',');
                    uint[] u32Vals = new uint[sVals.Length];
                    for (int i = 0; i < sVals.Length; ++i)
                    {
                        uint sv;
                        if (UInt32.TryParse(sVals[i], out sv))
                            u32Vals[i] = sv;
                        else
                        {
                            ErrMsg = "Invalid uint32 value: " + v;
                            break;
                        }
                    }
                    value = u32Vals;
                    break;
                case DataType.Float:
                    sVals = v.Split(',');
                    float[] fVals = new float[sVals.Length];
                    for (int i = 0; i < sVals.Length; ++i)
                    {
                        float sv;
                        // float and double are parsed, and formatted by Value, in the invariant
                        // culture, so the decimal separator is always '.' and never the ','
                        // that separates the elements.
                        if (float.TryParse(sVals[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sv))
                            fVals[i] = sv;
                        else
                        {
                            ErrMsg = "Invalid float value: " + v;
                            break;
                        }
                    }
                    value = fVals;
                    break;
                case DataType.Double:
                    sVals = v.Split(',');
                    double[] dVals = new double[sVals.Length];
                    for (int i = 0; i < sVals.Length; ++i)
                    {
                        double sv;
                        // AllowThousands cannot join digits across ',' here, because the input was
                        // already split on ',' before any element is parsed.
                        if (double.TryParse(sVals[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sv))
                            dVals[i] = sv;
                        else
                        {
                            ErrMsg = "Invalid double value: " + v;
                            break;
                        }
                    }
                    value = dVals;
                    break;
                case DataType.String:
                    // The text is cut to Size characters, so Size 0 keeps an empty string. For
                    // example, Size 4 and "ABCDEF" give "ABCD" without an error.
                    value = v.Length > Size ? v.Substring(0, Size) : v;
                    break;
            }
            return value;
        }
    }
}
