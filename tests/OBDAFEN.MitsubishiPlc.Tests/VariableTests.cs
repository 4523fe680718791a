/*
 * Tests Variable, which is built from a comma-separated definition line: device, start address,
 * name, type, string format, bit address, size and an optional value. The tests cover parsing and
 * ToString round trips, and Value text that sets ErrMsg when it will not parse. They also check
 * Clone against the copy constructor and Equals. Culture-independent number text and the
 * SizeInBytes results are checked as well.
 */
using System.Globalization;
using System.Threading;
using Xunit;

namespace OBDAFEN.MitsubishiPlc.Tests
{
    public class VariableTests
    {
        [Fact]
        public void DefinitionLineGivesFieldsAndToStringReadsBack()
        {
            // The device " d " is trimmed and upper-cased to "D".
            var v = new Variable(" d ,100,Speed,Int16,NONE,4,1,5");
            Assert.Equal("D", v.Device);
            Assert.Equal(100, v.StartAddr);
            Assert.Equal("Speed", v.Name);
            Assert.Equal(Variable.DataType.Int16, v.Type);
            Assert.Equal(Variable.StringFormat.NONE, v.StringType);
            Assert.Equal(4, v.BitAddr);
            Assert.Equal(1, v.Size);
            Assert.Equal("5", v.Value);

            var back = new Variable(v.ToString());
            // ToString gives the line in normal form, and parsing it again gives the same line.
            Assert.Equal("D,100,Speed,Int16,NONE,4,1,5", back.ToString());
            Assert.True(v.Equals(back));
        }

        [Fact]
        public void BadValueSetsErrMsgPrefixedWithName()
        {
            // Size 2 means two comma-separated Int16 values; no eighth field leaves the value
            // unset.
            var v = new Variable("D,0,Speed,Int16,NONE,0,2");
            v.Value = "1,x";
            // The message starts with the variable's name, and the text shows the whole value as
            // given.
            Assert.Equal("Speed: Invalid int16 value: 1,x", v.ErrMsg);
            v.Value = "1,2";
            // A value that parses clears ErrMsg to empty.
            Assert.Equal("", v.ErrMsg);
            Assert.Equal("1,2", v.Value);
        }

        [Fact]
        public void CloneOwnsItsArrayWhileCopySharesIt()
        {
            var v = new Variable("D,0,Speed,Int16,NONE,0,2");
            v.Value = "1,2";
            Variable clone = v.Clone();
            Variable copy = new Variable(v);
            Assert.True(v.Equals(clone));
            Assert.True(v.Equals(copy));

            ((short[])clone.rawValue)[0] = 8;
            // The clone's array is its own, so a change to it leaves the original's value alone.
            Assert.Equal("1,2", v.Value);
            ((short[])copy.rawValue)[0] = 9;
            // The copy constructor shares the original's array, so the change shows up in v.
            Assert.Equal("9,2", v.Value);
            // Equals compares element values, so the clone now differs.
            Assert.False(v.Equals(clone));
            // A value of another type is unequal, even the empty one that a read of size 0 gives.
            var empty = new Variable("D,0,E,Int16,NONE,0,0") { rawValue = new short[0] };
            Assert.False(empty.Equals(new Variable("D,0,T,String,ASCII,0,10,abc")));
        }

        [Fact]
        public void ByteAndFloatValuesReadBackWhateverTheCulture()
        {
            var bytes = new Variable("D,0,B,Byte,NONE,0,2,5");
            // Size 2 with only one value given still reads back as just "5".
            Assert.Equal("5", bytes.Value);
            bytes.Value = "1,300";
            // 300 is outside the byte range 0 to 255.
            Assert.Equal("B: Invalid byte value: 1,300", bytes.ErrMsg);

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as its decimal separator, which would clash with the
            // comma between elements. The points must therefore be read and written without regard
            // to the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var floats = new Variable("D,0,F,Float,NONE,0,2");
                floats.Value = "1.5,2.25";
                Assert.Equal("", floats.ErrMsg);
                Assert.Equal("1.5,2.25", floats.Value);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SizeInBytesFollowsTypeAndText()
        {
            // Three Int16 values take 3 × 2 = 6 bytes.
            Assert.Equal(6, new Variable("D,0,A,Int16,NONE,0,3").SizeInBytes());
            var text = new Variable("D,0,T,String,ASCII,0,10");
            // With no text the String size comes to 10 + 2 = 12. With "abc" it comes to 3 + 2 = 5,
            // so the text length takes the place of Size.
            Assert.Equal(12, text.SizeInBytes());
            text.Value = "abc";
            Assert.Equal(5, text.SizeInBytes());
        }
    }
}
