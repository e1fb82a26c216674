/*
 * Holds one named value, which may be a scalar, a string or a byte array, together with a limit
 * and a fill count used when the value is one field of a fixed-width record. The byte helpers pack
 * and unpack 16, 32 and 64-bit numbers little-endian, with one big-endian reader, and
 * SetValueInBytes cuts or pads byte data to _elementLimit. The typed getters format the value as
 * text and parse that text, so numbers and numeric strings read alike. GetType is redeclared to
 * report the value's type, and clsNameObjects relies on this when it checks item types.
 */
namespace tons;
public class clsNameObject{
    public String _Name;                   //Object Name
    public object _Value;                  //Object's Value 
    public ushort _elementLimit;          // maximum data size can be filled
    public ushort _elementCounter;        // data size filled
    
    /// <summary>
    /// The collection subclass records lookup and registry failures here.
    /// </summary>
    public Exception lastException;

    public bool IsArray(){
        if(_Value == null ) return false;
        return _Value.GetType().IsArray;
    }

    /// <summary>
    /// Hides object.GetType: it reports the type of _Value, or null when there is no value. Any
    /// call to GetType through a clsNameObject variable gets this version.
    /// </summary>
    public Type? GetType()
    {
        if(_Value == null ) return null;
        return _Value.GetType();

    }

    /// <summary>
    /// Assumes _Value is an array and casts to Array without checking.
    /// </summary>
    public int ElementsInside()
    {
        return ((Array)_Value).Length;
    }


    //-------------------------------------------------
    public clsNameObject()
    {
        _Name = "";
        _Value = null;
        _elementCounter = _elementLimit = 0;
        
    }

    //-------------------------------------------------
    public override string ToString()
    {
        String str;
        if (_Name == null) { str = " (null) : "; } else { str = _Name + " : "; }

        // A byte array prints as two-digit hex with a comma after every byte, e.g. {0x0A, 0xFF}
        // gives "name : 0A,FF,". A null value prints nothing after the name.
        if (_Value?.GetType() == typeof(byte[]))
        {
            foreach (byte b in ((byte[])_Value))
            {
                str += b.ToString("X02") + ",";
            }
        }
        else if (_Value?.GetType() == typeof(byte))
        {
            str += ((byte)_Value).ToString("X02");
        }
        else
        {
            str += String.Format("{0}", _Value);
        }
        return str;
    }

    /// <summary>
    /// True only when the value converts to the number 1, as 1 or "1" do; 2 gives false.
    /// </summary>
    public bool GetBool() { return Convert.ToInt16(_Value) == 1; }
    public string GetValueInString() { return String.Format("{0}", _Value); }
    /// <summary>
    /// These parse the formatted text of the value, so the string "42" and the int 42 both give 42.
    /// </summary>
    public long GetValueInLong() { return Convert.ToInt64(String.Format("{0}", _Value)); }
    public int GetValueInInt() { return Convert.ToInt32(String.Format("{0}", _Value)); }
    public double GetValueInDouble() { return Convert.ToDouble(String.Format("{0}", _Value)); }



    /// <summary>
    /// Stores the word little-endian: 0x1234 gives [0]=0x34 and [1]=0x12. A non-null _Value is
    /// reused as the byte array, so it must already be one with at least two bytes.
    /// </summary>
    public void SetValueAs2Bytes(ushort word)
    {
        if (_Value == null) _Value = new Byte[2];
        _elementCounter = 2;
        _elementLimit = 2;

        ushort wtemp = (ushort)(word >> 8);
        ((byte[])_Value)[1] = (byte)wtemp;               
        ((byte[])_Value)[0] = (byte)word;
    }
    //-----------------------------------------------------
    public ushort GetValueFrom2Bytes() { return (ushort)((((byte[])_Value)[1] << 8) + ((byte[])_Value)[0]); }
    //-----------------------------------------------------
    public void SetValueAs4Bytes(uint dword)
    {
        // Little-endian: 0x12345678 gives 78 56 34 12 at indexes 0 to 3. Counter and limit both
        // become 4.
        if (_Value == null) _Value = new Byte[4];
        _elementCounter = 4;
        _elementLimit = 4;

        ushort wtemp = (ushort)(dword >> 16);
        ((byte[])_Value)[3] = (byte)(wtemp >> 8);
        ((byte[])_Value)[2] = (byte)wtemp;

        wtemp = (ushort)(dword);
        ((byte[])_Value)[1] = (byte)(wtemp >> 8);
        ((byte[])_Value)[0] = (byte)wtemp;
    }
    /// <summary>
    /// Same layout for a signed value: -2 gives FE FF FF FF, since each shift keeps only its low
    /// byte.
    /// </summary>
    public void SetValueAs4Bytes(int dword)
    {
        if (_Value == null) _Value = new Byte[4];
        _elementCounter = 4;
        _elementLimit = 4;

        short wtemp = (short)(dword >> 16);
        ((byte[])_Value)[3] = (byte)(wtemp >> 8);
        ((byte[])_Value)[2] = (byte)wtemp;

        wtemp = (short)(dword);
        ((byte[])_Value)[1] = (byte)(wtemp >> 8);
        ((byte[])_Value)[0] = (byte)wtemp;
    }
    public uint GetValueFrom4BytesBE() { return GetValueFrom4BytesBE(0); }

    /// <summary>
    /// Big-endian from idx to the end of the array, first byte most significant: {0x12, 0x34, 0x56,
    /// 0x78} gives 0x12345678. Bytes beyond four shift the earliest ones out. A single byte value
    /// is returned as is.
    /// </summary>
    public uint GetValueFrom4BytesBE(int idx)
    {
        uint dword = 0;
        if (_Value != null)
        {
            if (_Value.GetType() == typeof(byte))
            {
                dword = (byte)_Value;
            }
            else
            {              
                int length = ((byte[])_Value).Length;
                dword = ((byte[])_Value)[idx];
                for (int i = 1; i + idx < length; i++)
                {
                    dword <<= 8;
                    dword += ((byte[])_Value)[i + idx];
                }
            }
        }
        return dword;
    }

    public uint GetValueFrom4Bytes() { return GetValueFrom4Bytes(0); }
    /// <summary>
    /// Little-endian from idx: {0x78, 0x56, 0x34, 0x12} gives 0x12345678. The third and fourth
    /// bytes are read only when present, so {0x01, 0x02, 0x03} gives 0x030201, while the first two
    /// bytes at idx are always read. A single byte value is returned as is.
    /// </summary>
    public uint GetValueFrom4Bytes(int idx)
    {
        uint dword = 0;
        if (_Value != null)
        {
            if (_Value.GetType() == typeof(byte))
            {
                dword = (byte)_Value;
            }
            else
            {
                if(((byte[])_Value).Length > 3 + idx) dword = ((byte[])_Value)[idx + 3];
                if(((byte[])_Value).Length > 2 + idx)dword = (dword << 8) + ((byte[])_Value)[idx + 2];
                dword = (dword << 8) + ((byte[])_Value)[idx + 1];
                dword = (dword << 8) + ((byte[])_Value)[idx + 0];
            }
        }
        return dword;
    }


    /// <summary>
    /// Writes the high half first and copies it to bytes 4 to 7, then writes the low half into
    /// bytes 0 to 3. For example, 0x1122334455667788 gives 88 77 66 55 44 33 22 11. The limit
    /// briefly drops to 4 in between and ends at 8.
    /// </summary>
    public byte[] SetValueAs8Bytes(ulong lword)
    {
        if (_Value == null) _Value = new Byte[8];
        uint dword;

        dword = (uint)(lword >> 32);
        SetValueAs4Bytes(dword);
        for (int i = 0; i < 4; i++) { ((byte[])_Value)[i + 4] = ((byte[])_Value)[i]; }

        dword = (uint)lword;
        SetValueAs4Bytes(dword);
        _elementCounter = 8;
        _elementLimit = 8;
        return (byte[])_Value;
    }
    /// <summary>
    /// Signed form of the same layout; the arithmetic shift keeps the sign in the high half.
    /// </summary>
    public byte[] SetValueAs8Bytes(long lword)
    {
        if (_Value == null) _Value = new Byte[8];
        int dword;

        dword = (int)(lword >> 32);
        SetValueAs4Bytes(dword);
        for (int i = 0; i < 4; i++) { ((byte[])_Value)[i + 4] = ((byte[])_Value)[i]; }

        dword = (int)lword;
        SetValueAs4Bytes(dword);
        _elementCounter = 8;
        _elementLimit = 8;
        return (byte[])_Value;
    }
    /// <summary>
    /// Reverses SetValueAs8Bytes: bytes 4 to 7 form the high half, which is multiplied by 65536
    /// twice (2^32), and bytes 0 to 3 are added.
    /// </summary>
    public ulong GetValueFrom8Bytes()
    {
        return ((ulong)GetValueFrom4Bytes(4)) * 65536 * 65536 + ((ulong)GetValueFrom4Bytes());
    }

    //-----------------------------------------------------
    public void SetUTF8bytes(String data)
    {
        // With fitting on, the encoded bytes are cut or zero-padded to _elementLimit: with a limit
        // of 8, "abc" gives 61 62 63 followed by five zeros.
        byte[] strbyte = System.Text.Encoding.UTF8.GetBytes(data);
        this.SetValueInBytes(strbyte, true);                //will link to "_elementLimit" and return default value to "_elementLimit" 
    }

    public String GetUTF8StringFromBytes()
    {
        // Strips NUL and space from both ends, which removes the zero padding that SetUTF8bytes
        // adds. Any value that is not a byte array gives an empty string.
        char[] chars = { '\0', ' ' };
        if (GetType() == typeof(Byte[]))
        {
            return System.Text.Encoding.UTF8.GetString((Byte[])_Value).Trim(chars);
        }
        else
        {
            return String.Empty;
        }
    }


    //-------------------------------------------------
    public void SetValue(object val)
    {
        // The counter becomes the array length, 1 for a single value, or 0 for null; _elementLimit
        // is left alone.
        _Value = val;
        if (val == null) { _elementCounter = 0; }
        else
        {
            Type t = val.GetType();
            _elementCounter = (ushort)(t.IsArray ? ((Array)val).Length : 1);
        }
    }

    /// <summary>
    /// Same rule as the two-argument overload, but only the first length bytes of val count.
    /// </summary>
    public void SetValueInBytes(Byte[] val, int length, bool bFitLimit)
    {
        _elementCounter = (ushort)length;
        if ((length < _elementLimit & bFitLimit) || length > _elementLimit)
        {
            _elementCounter = _elementLimit;
            _Value = new byte[_elementCounter];
            Array.Copy(val, (Byte[])(_Value), (_elementCounter > length ? length : _elementCounter));
        }
        else
        {
            _elementCounter = (ushort)length;
            Array.Copy(val, ((Byte[])(_Value)), length);
        }
    }
    //-------------------------------------------------
    public void SetValueInBytes(Byte[] val, bool bFitLimit)
    {
        // With a limit of 4: six bytes are cut to the first four. Two bytes with bFitLimit become
        // a new four-byte array ending in two zeros. Two bytes without it are copied into the
        // array already in _Value, with counter 2. Exactly four bytes also take that last path, so
        // _Value must already be a large enough array.
        _elementCounter = (ushort)val.Length;
        if ((val.Length < _elementLimit & bFitLimit) || val.Length > _elementLimit)
        {
            _elementCounter = _elementLimit;
            _Value = new byte[_elementCounter];
            Array.Copy(val, (Byte[])(_Value), (_elementCounter > val.Length ? val.Length : _elementCounter));
        }
        else
        {
            _elementCounter = (ushort)val.Length;
            Array.Copy(val, (Byte[])(_Value), _elementCounter);
        }
    }
        


}
