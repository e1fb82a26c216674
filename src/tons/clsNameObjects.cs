/*
 * Keeps an ordered list of named values and moves them between that list and delimited text,
 * fixed-width text or binary records, and a registry key. Items are found by linear search on
 * name. AddParam returns an existing item rather than adding a second one, while the parsers clear
 * the list and build fresh items. Binary and text slicing use each item's _elementLimit as its
 * field width, so the layout must be set up first, with AddParam(name, limit). Registry work needs
 * EnableRegistryOperation to open _registry; SaveToRegistry writes only when write-back was
 * chosen, and the finalizer calls it through Destroy.
 */
using Microsoft.Win32;

namespace tons;
public class clsNameObjects : clsNameObject
{
    /// <summary>
    /// Order matters: the positional setters, the CSV output and the binary layout all follow it.
    /// </summary>
    public List<clsNameObject> Items;
    /// <summary>
    /// Set by EnableRegistryOperation. While it is null, SaveToRegistry and the
    /// Remove...FromRegistry methods return false, LoadFromRegistry returns true and
    /// LoadAllValuesFromRegistry returns 0.
    /// </summary>
    RegistryKey? _registry = null;
    /// <summary>
    /// Guards Items only in Destroy, in both Remove overloads and in the search of AddParam(name,
    /// limit); other members use the list without it.
    /// </summary>
    private object locker;

    /// <summary>
    /// Chosen in EnableRegistryOperation; while it is false, SaveToRegistry writes nothing.
    /// </summary>
    bool _bEnableWriteBack;
    //-------------------------------------------------
    public clsNameObjects()
    {
        _Name = "";
        _Value = null;
        _elementLimit = 0;
        _elementCounter = 0;
        lastException = null;

        Items = new List<clsNameObject>();
        locker = new object();
        _bEnableWriteBack = false;
    }

    /// <summary>
    /// Finalization saves to the registry when write-back is enabled, then clears the list.
    /// </summary>
    ~clsNameObjects()
    {
        Destroy();
    }


    public int Count { get { return Items.Count; } }

    /// <summary>
    /// Saves first, so the values still exist when they are written, then empties the list.
    /// </summary>
    public void Destroy()
    {
        SaveToRegistry();
        if (Items != null) lock (locker) { Items.Clear(); }
    }

    /// <summary>
    /// Keeps names and limits but drops each value and resets its counter, so the same layout can
    /// be refilled.
    /// </summary>
    public void Clean()
    {
        foreach (clsNameObject r in Items) { r._Value = null; r._elementCounter = 0; }
    }

    //-------------------------------------------------
    public bool RemoveValueFromRegistry(String name)
    {
        // Any exception, including the one from a null _registry before EnableRegistryOperation,
        // becomes false.
        try
        {
            _registry.DeleteValue(name);
        }
        catch
        {
            return false;
        }
        return true;
    }
    //-------------------------------------------------
    public bool RemoveSubKeyFromRegistry(String name)
    {
        // DeleteSubKey fails when the subkey has subkeys of its own, and that failure also gives
        // false.
        try
        {
            _registry.DeleteSubKey(name);
        }
        catch
        {
            return false;
        }
        return true;
    }

    public bool RemoveSubKeyTreeFromRegistry(String name)
    {
        try
        {
            // Deletes the subkey together with everything beneath it.
            _registry.DeleteSubKeyTree(name);
        }
        catch
        {
            return false;
        }
        return true;
    }
    //-------------------------------------------------
    public bool Remove(String name)
    {
        // Only the first item with the name is removed; DelParam removes every item with it.
        clsNameObject? fObj = null;
        lock (locker)
        {
            foreach (clsNameObject obj in Items)
            {
                if (obj._Name == name) { fObj = obj; break; }
            }

            if (fObj == null) return false;
            return Items.Remove(fObj);
        }
    }
    //-------------------------------------------------
    public bool Remove(clsNameObject obj) { lock (locker) { return Items.Remove(obj); } }
    //-------------------------------------------------
    public void Duplicate(clsNameObjects objs)
    {
        // Values are shared by reference, so a copied byte array is the same array in both lists.
        // Duplicate names in the source collapse into one item, because AddParam returns the
        // existing item, and the last value wins.
        Items.Clear();
        foreach (clsNameObject obj in objs.Items)
        {
            clsNameObject newObj = AddParam(obj._Name);
            newObj._Value = obj._Value;
            newObj._elementCounter = obj._elementCounter;
            newObj._elementLimit = obj._elementLimit;
        }
    }

    //-------------------------------------------------
    public void CopyParams(clsNameObjects objs)
    {
        // Takes the layout only: names and limits, with every value null and every counter 0.
        Items.Clear();
        foreach (clsNameObject obj in objs.Items)
        {
            AddParam(obj._Name)._elementLimit = obj._elementLimit;
        }
        Clean();
    }

    //-------------------------------------------------
    public void ToUpper()
    {
        // Only string values change; other types and nulls are skipped.
        foreach (clsNameObject obj in Items)
        {
            if(obj == null || obj._Value == null) continue;

            if (obj._Value.GetType() == typeof(String))
            {
                obj._Value = ((String)(obj._Value)).ToUpper();
            }
        }
    }

    //-------------------------------------------------
    public void ToLower()
    {
        foreach (clsNameObject obj in Items)
        {
            if(obj == null || obj._Value == null) continue;
            if (obj._Value.GetType() == typeof(String))
            {
                obj._Value = ((String)(obj._Value)).ToLower();
            }
        }
    }



    //-------------------------------------------------
    public char GetChar(String name) { return (GetChar(name, 0)); }
    /// <summary>
    /// A string value gives its character at idx when idx is inside its length. A char value is
    /// returned only for idx 0. Anything else gives '\0'.
    /// </summary>
    public char GetChar(String name, int idx)
    {
        char temp = '\0';
       
        clsNameObject obj = GetObject(name);
        if(obj!=null)
        {
            if (obj._Value != null)
            {
                if (obj._Value.GetType() == typeof(String))
                {
                    if (idx < ((String)(obj._Value)).Length) temp = ((String)(obj._Value)).ToCharArray()[idx];
                }
                else if (obj._Value.GetType() == typeof(char))
                {
                    if (idx == 0) temp = (char)obj._Value;
                }
            }
        }
        return temp;
    }

    //-------------------------------------------------
    public String ToCSVWithName(bool IncludeNullValue, String? defaultValForNull)
    {
        // Items a=1 and b=null give "a=1,b=(null)" with IncludeNullValue and "a=1" without it;
        // each value is written with its own ToString.
        String str = "";
        String temp = ""; 

        if (defaultValForNull == null) defaultValForNull = "(null)";
        foreach (clsNameObject obj in Items)
        {
            if (IncludeNullValue)
            {
                str = obj._Name + "=";
                str += (obj._Value == null) ? defaultValForNull : obj._Value.ToString();
                str += ",";
                temp += str;
            }
            else
            {
                if (obj._Value != null)
                {
                    str = obj._Name + "=" + obj._Value.ToString() + ",";
                    temp += str;
                }
            }
        }
        // Cuts the trailing comma; with no field written the text stays empty.
        return temp.Length > 0 ? temp.Substring(0, temp.Length - 1) : temp;
    }
    //-------------------------------------------------
    public String ToCSV()
    {
        // Writes values only, with a null written as an empty field: a=1 and b=null give "1,".
        String str;
        String temp = "";

        foreach (clsNameObject obj in Items)
        {
            str = (obj._Value == null) ? "" : obj._Value.ToString();
            str += ",";
            temp += str;
        }
        return temp.Length > 0 ? temp.Substring(0, temp.Length - 1) : temp;
    }


    //-------------------------------------------------
    public override String ToString()
    {
        // Joins each item's own text. A byte array item already ends in a comma, so two commas
        // follow it, as in "x : 0A,,y : 5".
        String str;
        String temp = "";

        foreach (clsNameObject obj in Items)
        {
            str = obj.ToString() + ",";
            temp += str;
        }
        return temp.Length > 0 ? temp.Substring(0, temp.Length - 1) : temp;
    }


    /// <summary>
    /// True when the item exists and its value's text parses to a nonzero int. A missing item gives
    /// false rather than going through GetValueInInt's -1.
    /// </summary>
    public bool GetValueInBool(String name) { return (GetValue(name) != null && GetValueInInt(name) != 0); }
    //--------------------------------------------------
    public object? GetValue(String name)
    {
        // The first item with the name wins. A missing name returns null and records an exception,
        // while an item holding null returns null without one.
        foreach (clsNameObject obj in Items)
        {
            if (obj._Name == name) return obj._Value;
        }
        lastException = new NullReferenceException("沒有 [ " + name + " ] 這個物件名稱 !");
        return null;
    }

    //--------------------------------------------------
    public String GetValueInString(String name)
    {
        
        object? temp = GetValue(name);
        if (temp == null) return "";
        return String.Format("{0}", temp);

    }
    //--------------------------------------------------
    public long GetValueInLong(String name)
    {
        // A missing name or null value gives -1, empty text gives 0, and any other text is parsed,
        // so "12" gives 12.
        object? temp = GetValue(name);
        if (temp == null) return -1;
        String? str = String.Format("{0}", temp);
        if (str.Length == 0) return 0;
        return Convert.ToInt64(str);
    }
    //-------------------------------------------------
    public int GetValueInInt(String name)
    {
        object? temp = GetValue(name);
        if (temp == null) return -1;
        String str = String.Format("{0}", temp);
        if (str.Length == 0) return 0;
        return Convert.ToInt32(str);
    }

    //-------------------------------------------------
    public double GetValueInDouble(String name)
    {
        // Unlike the integer getters, a missing item gives 0.0 rather than -1.
        object? temp = GetValue(name);
        if (temp == null) return 0.0d;
        String str = String.Format("{0}", temp);
        if (str.Length == 0) return 0.0d;
        return Convert.ToDouble(str);
    }

    //--------------------------------------------------
    public clsNameObject? GetObject(String name)
    {
        // Same search and miss handling as GetValue, but returns the item itself, so callers can
        // change its limit or counter.
        foreach (clsNameObject obj in Items)
        {
            if (obj._Name == name) return obj;
        }
        lastException = new NullReferenceException("沒有 [ " + name + " ] 這個物件名稱 !");
        return null;

    }

    //--------------------------------------------------
    public clsNameObject? findObject(String name)
    {
        return GetObject(name);
    }

    //--------------------------------------------------
    public void DelParam(string name)
    {
        // Stepping i back after RemoveAt keeps the next item from being skipped, so every item
        // with the name is removed.
        if (this.Items != null)
        {
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i]._Name == name)
                {
                    this.Items.RemoveAt(i--);

                }
            }
        }
    }

    //-------------------------------------------------
    public clsNameObject AddParam(String name)
    {
        // Never adds a second item with the same name: a match is returned as is, with its value
        // kept.
        clsNameObject newObj;
        if (this.Items != null)
        {
            foreach (clsNameObject obj in Items)
            {
                if (obj._Name == name)
                {
                    return obj;
                }
            }
        }
        newObj = new clsNameObject();
        newObj._Name = name;
        Items.Add(newObj);
        return newObj;
    }

    //-------------------------------------------------
    public clsNameObject AddParam(String name, ushort Limited_Length)
    {
        // An existing item keeps its old limit; only a new item gets Limited_Length. The lock
        // covers the search but not the add.
        clsNameObject newObj;
        lock (locker)
        {
            foreach (clsNameObject obj in Items)
            {
                if (obj._Name == name)
                {
                    return obj;
                }
            }
        }

        newObj = new clsNameObject();
        newObj._Name = name;
        newObj._elementLimit = Limited_Length;
        Items.Add(newObj);
        return newObj;
    }

    //-------------------------------------------------
    public void SetValues(params object[] datalist)
    {
        // Assigns by position, datalist[0] to the first item and so on, and stops at the shorter
        // of the two lists.
        for (int i = 0; i < Items.Count; i++)
        {
            if (i >= datalist.Length) { break; }
            Items[i].SetValue(datalist[i]);
        }
    }
    //-------------------------------------------------
    public bool SetValue(String name, object? val)
    {
        // Does not create the item: a missing name gives false and records an exception.
        // InsertValue creates the item instead.
        clsNameObject? obj;
        bool ret = true;
        obj = GetObject(name);
        if (obj != null) { obj.SetValue(val); }
        else
        {
            ret = false;
            lastException = new NullReferenceException("沒有 [ " + name + " ] 這個物件 !");
        }
        return ret;
    }
    //-------------------------------------------------
    // create (assign) object and set value and set length as its value
    public void InsertValue(String name, object val)
    {
        // Creates the item when missing, otherwise overwrites its value and counter; InsertParam
        // does the same.
        clsNameObject obj = AddParam(name);
        obj.SetValue(val);
    }

    //-------------------------------------------------
    // create (assign) object as blank
    public void InsertParam(String name, object? val)
    {
        clsNameObject obj = AddParam(name);
        obj.SetValue(val);
    }


    //-------------------------------------------------
    // create object in list which is seperated by comma(,)  
    public int ExtractValueFromComaString(String comaString)
    {
        char[] seperators = { ',', '，' };
        return ExtractValueFromComaString(comaString, seperators, -1, false);
    }

    //-------------------------------------------------
    // create object in list which is seperated by comma(,)  
    public int ExtractValueFromComaString(String comaString, char[] seperators)
    {
        return ExtractValueFromComaString(comaString, seperators, -1, false);
    }

    //-------------------------------------------------
    // create objec list which is seperated by comma(,)  
    public int ExtractValueFromComaString(String comaString, int segs)
    {
        char[] seperators = { ',', '，' };
        return ExtractValueFromComaString(comaString, seperators, segs, false);
    }

    //-------------------------------------------------
    // create object list which is seperated by comma(,)  
    public int ExtractValueFromComaString(String comaString, char[] seperators, int segs, bool withFieldName)
    {
        // Replaces the whole list with one item per field and returns the count; a null string
        // returns 0 and leaves the list as it was. Fields are trimmed: an empty input gives one
        // empty field, and "a," gives "a" and "".
        int pos = 0;

        if (comaString == null) return 0;

        Items.Clear();
        int currentPos;
        int numericID = 0;
        do
        {
            ++numericID;

            clsNameObject oneObj = new clsNameObject();
            currentPos = comaString.Length;
            
            String eachString = "";

            // Once numericID reaches segs, the rest of the string becomes the last field:
            // "a,b,c,d" with segs 2 gives "a" and "b,c,d".
            if (segs <= 0 || numericID < segs)
            {
                // Separators are tried in array order, and the first one found anywhere is used,
                // not the one nearest the start. With ',' listed before '，', "a，b,c" first yields
                // "a，b".
                foreach (char sep in seperators)
                {
                    pos = comaString.IndexOf(sep);
                    if (pos >= 0) { currentPos = pos; break; }
                }
                eachString = comaString.Substring(0, currentPos);
            }
            else
            {
                eachString = comaString; pos = -1;
            }
            eachString = eachString.Trim();
            // With field names, "x=5" becomes name x with value "5". A field with no '=', or one
            // that starts with '=', keeps its whole text as the value and gets an index name.
            if (withFieldName)
            {
                int cutpos = eachString.IndexOf("=");
                if (cutpos > 0)
                {
                    oneObj._Name = eachString.Substring(0, cutpos );
                    eachString = eachString.Substring(cutpos + 1);
                }
                else { oneObj._Name = String.Format("{0}", Items.Count); }
                oneObj._Value = eachString;
            }
            else
            {
                // Index names count up from "0" in list order, since Items.Count is read before
                // the add.
                oneObj._Name = String.Format("{0}", Items.Count);
                oneObj._Value = eachString;
            }
            
            Items.Add(oneObj);

            // After the last field, pos is -1 and the loop ends.
            if (pos >= 0)
            {
                comaString = comaString.Substring((pos + 1));
            }

        } while (pos >= 0);
        return Items.Count;
    }

    //-------------------------------------------------
    // trim string split by comma(,), creating each split field into an object
    public int CreateObjFromComaString(String comaString)
    {
        char[] seperators = { ',', '，' };
        return CreateObjFromComaString(comaString, seperators, -1, false);
    }

    //-------------------------------------------------
    // create object list with seperators provided
    public int CreateObjFromComaString(String comaString, char[] seperators)
    {
        return CreateObjFromComaString(comaString, seperators, -1, false);
    }

    //-------------------------------------------------
    // create object in list which is seperated by comma(,)  
    public int CreateObjFromComaString(String comaString, int segs)
    {
        char[] seperators = { ',', '，' };
        return CreateObjFromComaString(comaString, seperators, segs, false);
    }


    //-------------------------------------------------
    // 從逗點字串中生成對應的物件 (包括名稱與數據) 
    public int CreateObjFromComaString(String comaString, char[] seperators, int segs, bool withValue)
    {
        // Splits like ExtractValueFromComaString, but each field becomes an item name with a null
        // value, which builds a layout rather than data.
        int pos = 0;

        if (comaString == null) return 0;

        Items.Clear();
        int currentPos;
        int numericID = 0;
        do
        {
            ++numericID;

            clsNameObject oneObj = new clsNameObject();
            currentPos = comaString.Length;

            String eachString = "";

            if (segs <= 0 || numericID < segs)
            {
                foreach (char sep in seperators)
                {
                    pos = comaString.IndexOf(sep);
                    if (pos >= 0) { currentPos = pos; break; }
                }
                eachString = comaString.Substring(0, currentPos);
            }
            else
            {
                eachString = comaString; pos = -1;
            }
            eachString = eachString.Trim();
            // With withValue, "x=5" gives name x and value "5"; any other field stays a name with
            // a null value.
            if (withValue)
            {
                int cutpos = eachString.IndexOf("=");
                if (cutpos > 0)
                {
                    oneObj._Name = eachString.Substring(0, cutpos);
                    eachString = eachString.Substring(cutpos + 1);
                    oneObj._Value = eachString;
                }
                else 
                {
                    oneObj._Name = eachString;
                    oneObj._Value = null;
                }
            }
            else
            {
                oneObj._Name = eachString;
                oneObj._Value = null;
            }

            Items.Add(oneObj);

            if (pos >= 0)
            {
                comaString = comaString.Substring((pos + 1));
            }

        } while (pos >= 0);
        return Items.Count;
    }

    //-------------------------------------------------
    public bool SetValueFromTextString(String income)
    {
        // Cuts the text into consecutive slices, one per item, each _elementLimit characters wide.
        // Limits 2 and 3 with "ABCDE" give "AB" and "CDE"; with "ABC" they give "AB" and "C", and
        // any further item gets an empty string. Counters become the slice lengths, and an empty
        // list throws.
        int pos = 0;
        int dataLen;

        int length = income.Length;
        if (Items.Count == 0)
        { throw new NullReferenceException("Nothing in Object list to set ! You should use AddParam(...) in advance !"); }

        foreach (clsNameObject obj in Items)
        {
            dataLen = obj._elementLimit;
            if ((pos + dataLen) > length) { dataLen = length - pos; }
            if (dataLen < 0) { return false; }
            obj._elementCounter = (ushort)dataLen;
            obj._Value = income.Substring(pos, dataLen);
            pos += dataLen;
        }

        return true;
    }

    //--------------------------------------------------
    // create (assign) object and set value 
    public void SetValueInBytes(String name, Byte[] val, bool bFitLimit)
    {
        clsNameObject obj = AddParam(name);
        obj.SetValueInBytes(val, bFitLimit);
    }

    //-------------------------------------------------
    public bool SetValueFromBinary(Byte[] data) { return SetValueFromBinary(data, data.Length); }
    public bool SetValueFromBinary(Byte[] data, int dataLen)
    {
        // Works like SetValueFromTextString but over bytes: each item takes _elementLimit bytes in
        // order. Limits 1 and 2 with {0xAA, 0xBB, 0xCC} give the single byte 0xAA and the array
        // {0xBB, 0xCC}. Once the data is used up, later items get empty arrays.
        int pos = 0;


        if (Items.Count == 0) { throw new NullReferenceException("Nothing in Object list to set ! "); }
        if (dataLen > data.Length) { throw new NullReferenceException("Assigned data length exceeds the array size ! "); }

        int length;
        foreach (clsNameObject obj in Items)
        {
            length = obj._elementLimit;
            if ((pos + length) > dataLen) { length = dataLen - pos; }
            if (length < 0) { return false; }
            obj._elementCounter = (ushort)length;
            // A width of one stores a plain byte, not a one-byte array; GenerateBinary accepts
            // both.
            if (length == 1) { obj._Value = data[pos]; }
            else
            {
                obj._Value = new byte[length];
                Array.Copy(data, pos, (byte[])obj._Value, 0, length);
            }
            pos += length;
        }

        return true;
    }

    //-------------------------------------------------
    public bool SetValueFromBinaryTail(Byte[] data) { return SetValueFromBinaryTail(data, data.Length); }
    public bool SetValueFromBinaryTail(Byte[] data, int dataLen)
    {
        if (Items.Count == 0) { throw new NullReferenceException("Nothing in Object list to set ! "); }
        if (dataLen > data.Length) { throw new NullReferenceException("Assigned data length exceeds the array size ! "); }

        int i;

        // Fills from the end: the last item takes the last bytes, moving toward the front. Limits
        // 2 and 1 with {1, 2, 3, 4} give the last item 4 and the first item {2, 3}, and byte 1 is
        // left over. Items reached after the data runs out get empty arrays.
        int pos = dataLen-1;
        for (i = Items.Count - 1; i >= 0; i--)
        {
            clsNameObject obj = Items[i];

            int length = obj._elementLimit;
            if ((pos - length) < 0) { length = pos + 1; }
            if (length < 0) { break; }

            obj._elementCounter = (ushort)length;
            if (length == 1) { obj._Value = data[pos]; }
            else
            {
                obj._Value = new byte[length];
                Array.Copy(data, pos - length + 1, (byte[])obj._Value, 0, length);
            }

            pos -= length;
        }

        return true;
    }


    //-------------------------------------------------
    public byte[]? GenerateBinary()
    {

        // Packs every byte and byte array value into one buffer in list order, skipping nulls;
        // this reverses SetValueFromBinary.
        byte[]? buffer;
        int TotalDataLen = 0;
        foreach (clsNameObject obj in Items)
        {
            if (obj._Value != null)
            {
                // This GetType is the hiding member, so it tests the value's type; a value of any
                // other type makes the method return null.
                if (obj.GetType() != typeof(byte[]) && obj.GetType() != typeof(byte)) { return null; }
                TotalDataLen += obj._elementCounter;
            }
        }

        buffer = new byte[TotalDataLen];
        int pos = 0;

        foreach (clsNameObject obj in Items)
        {
            if (obj._Value != null)    //skip if Item._Value is null 
            {
                // _elementCounter, not the array length, sets how many bytes are copied, so the
                // counter and the array must agree.
                int length = obj._elementCounter;
                if (obj.GetType() == typeof(byte[]))
                {
                    Array.Copy((Byte[])(obj._Value), 0, buffer, pos, length);

                }
                else
                {
                    buffer[pos] = (byte)(obj._Value);
                }
                pos += length;
            }
        }

        return buffer;
    }


    //-------------------------------------------------
    public bool EnableRegistryOperation(RegistryHive subRootKind, String keyName, bool bEnableWriteBack)
    {

        // Opens keyName under the chosen hive on the local machine, replacing any key opened
        // before, and returns true only when a key was obtained.
        RegistryKey? rbase = null;

        _bEnableWriteBack = bEnableWriteBack;

        rbase = RegistryKey.OpenRemoteBaseKey(subRootKind, Environment.MachineName);

        if (rbase == null) { return false; }
        _registry?.Dispose();

        try
        {
            // With write-back, the key is opened writable and created when missing; otherwise it
            // is opened read-only, and a missing key gives null and false.
            if (bEnableWriteBack)
            {
                _registry = rbase.CreateSubKey(keyName);
            }
            else { _registry = rbase.OpenSubKey(keyName); }
        }
        catch (Exception e)
        {
            lastException = e;
            return false;
        }
        finally { rbase.Dispose(); }

        return (_registry != null);
    }
    //-------------------------------------------------
    public bool SaveToRegistry()
    {
        // Writes each item as a value named after it. Returns true only after every item is
        // written and flushed. An exception stops the loop, leaving the earlier items written, and
        // gives false.
        if (_bEnableWriteBack == false) { return false; }
        if (_registry != null)
        {
            try
            {
                foreach (clsNameObject obj in Items)
                {
                    RegistryValueKind val_kind;
                    Type? otype = obj.GetType();
                    // Items with a null value are skipped, since GetType here reports the value's
                    // type.
                    if (otype == null) continue;
                    if (otype == typeof(IntPtr))
                    {
                        val_kind = RegistryValueKind.QWord;
                        _registry.SetValue(obj._Name, ((IntPtr)obj._Value).ToInt64(), val_kind);

                    }
                    else if (otype == typeof(uint) || otype == typeof(int) || otype == typeof(ushort) || otype == typeof(short) || otype == typeof(byte) || otype == typeof(float))
                    {
                        // Small numbers become a DWORD through Convert.ToUInt32. A negative number
                        // overflows and ends the save, and a float is rounded to a whole number.
                        val_kind = RegistryValueKind.DWord;
                        _registry.SetValue(obj._Name, Convert.ToUInt32(obj._Value), val_kind);
                    }
                    else if (otype == typeof(double) || otype == typeof(long) || otype == typeof(ulong))
                    {
                        // A double is rounded to a whole number before it is stored as a QWORD.
                        val_kind = RegistryValueKind.QWord;
                        _registry.SetValue(obj._Name, Convert.ToUInt64(obj._Value), val_kind);
                    }

                    else if (otype == typeof(byte[]))
                    {
                        val_kind = RegistryValueKind.Binary;
                        _registry.SetValue(obj._Name, (Byte[])obj._Value, val_kind);
                    }
                    else if (otype == typeof(String))
                    {
                        val_kind = RegistryValueKind.String;
                        _registry.SetValue(obj._Name, ((String)obj._Value), val_kind);
                    }
                    else
                    {
                        // Any other type, such as bool or char, is stored as its ToString text.
                        val_kind = RegistryValueKind.String;
                        _registry.SetValue(obj._Name, obj._Value.ToString(), val_kind);
                    }

                }
                _registry.Flush();
                return true;
            }
            catch (Exception e)
            {
                lastException = e;
            }
        }
        return false;
    }

    //-------------------------------------------------
    public bool LoadFromRegistry()
    {
        // Reads the value named after each item. An item with no stored value gets null and makes
        // the result false, but the rest are still read. Counters are left unchanged, and with no
        // key open the method returns true.
        bool ret = true;
        if (_registry != null)
        {
            try
            {
                foreach (clsNameObject obj in Items)
                {
                    obj._Value = _registry.GetValue(obj._Name);
                    if (obj._Value == null) { ret = false; }
                }
            }
            catch (Exception e)
            {
                ret = false;
                lastException = e;
            }
        }
        return ret;
    }

    //-------------------------------------------------
    public int LoadAllValuesFromRegistry(bool bClearFirst)
    {
        String[]? entryNames = null;

        if (bClearFirst) Items.Clear();

        if (_registry != null)
        {
            try
            {

                entryNames = _registry.GetValueNames();
                foreach (String name in entryNames)
                {
                    // Each stored value name becomes an item, created when missing, with its
                    // counter set by SetValue.
                    AddParam(name).SetValue(_registry.GetValue(name));
                }
            }
            catch (Exception e)
            {
                lastException = e;
            }
        }
        // Gives the number of value names read, or 0 when no key is open or listing the names
        // failed.
        if (entryNames == null) return 0;
        return entryNames.Length;
    }



}
