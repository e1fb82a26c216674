/*
 * Checks clsNameObjects on five paths: fixed-width fields read from bytes and written back, text
 * split on separators with or without names, fixed-width text, printing an empty list, and reading
 * values as bool or as a big-endian number.
 */
using tons;
using Xunit;

namespace BraraTec.Tests;

/// <summary>
/// clsNameObjects: binary, comma-separated and fixed-width parsing.
/// </summary>
public class NameObjectsTests
{
    [Fact]
    public void Binary_RoundTrips_WithAOneByteFieldHeldAsAByte()
    {
        var objs = new clsNameObjects();
        objs.AddParam("cmd", 1);
        objs.AddParam("len", 2);
        objs.AddParam("data", 3);
        // The widths 1, 2 and 3 add up to the 6 bytes here, so the fields get 0x10, then 02 00,
        // then AA BB CC.
        byte[] data = { 0x10, 0x02, 0x00, 0xAA, 0xBB, 0xCC };

        Assert.True(objs.SetValueFromBinary(data));

        // A field one byte wide comes back as a byte, while wider fields come back as byte arrays.
        Assert.Equal((byte)0x10, objs.GetValue("cmd"));
        Assert.Equal(new byte[] { 0x02, 0x00 }, objs.GetValue("len"));
        Assert.Equal(data, objs.GenerateBinary());
    }

    [Fact]
    public void CommaString_WithSegs_LeavesTheRestInTheLastField_AndWithFieldNames_NamesEach()
    {
        var objs = new clsNameObjects();

        // With 2 segments, "a" is the first field and the second field keeps the rest, "b,c,d",
        // without its leading space.
        Assert.Equal(2, objs.ExtractValueFromComaString("a, b,c,d", 2));
        Assert.Equal("a", objs.GetValueInString("0"));
        Assert.Equal("b,c,d", objs.GetValueInString("1"));

        // With names on, "x=1" and "y=2" are stored under x and y, and the unnamed "3" is stored
        // under its index "2".
        Assert.Equal(3, objs.ExtractValueFromComaString("x=1, y=2, 3", new[] { ',' }, -1, true));
        Assert.Equal(2, objs.GetValueInInt("y"));
        Assert.Equal("3", objs.GetValueInString("2"));
    }

    [Fact]
    public void FixedWidthText_ShortTextCutsTheLastField()
    {
        var objs = new clsNameObjects();
        objs.AddParam("id", 2);
        objs.AddParam("name", 4);

        // "07Bob" has 5 characters for fields of 2 and 4, so "name" gets only the 3 that remain.
        Assert.True(objs.SetValueFromTextString("07Bob"));

        Assert.Equal("07", objs.GetValueInString("id"));
        Assert.Equal("Bob", objs.GetValueInString("name"));
    }

    [Fact]
    public void Text_OfAnEmptyListOrAnItemWithNoValue_GivesNoError()
    {
        var objs = new clsNameObjects();

        Assert.Equal("", objs.ToString());
        Assert.Equal("", objs.ToCSV());
        Assert.Equal("", objs.ToCSVWithName(false, null));

        objs.AddParam("a");
        Assert.Equal("a : ", objs.ToString());
    }

    [Fact]
    public void Readers_MissingNameIsNotTrue_AndBigEndianFromAnIndexRunsToTheEnd()
    {
        var objs = new clsNameObjects();
        objs.InsertValue("on", 1);

        Assert.True(objs.GetValueInBool("on"));
        Assert.False(objs.GetValueInBool("missing"));

        objs.InsertValue("word", new byte[] { 0x12, 0x34, 0x56 });
        // From index 1 the bytes 34 56 read big-endian give 0x3456.
        Assert.Equal(0x3456u, objs.GetObject("word")!.GetValueFrom4BytesBE(1));
    }
}
