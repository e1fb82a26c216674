/*
 * Wraps one LiteDB database handle. Open builds an exclusive-mode connection string from a path
 * under the current directory plus caller options, and replaces any handle already open. OpenTable
 * wraps a named collection in EzTable. Failures come back as false or null, with the exception
 * kept.
 */
using System;
using System.IO;
using LiteDB;



namespace tons;

public class EzLiteDB
{

    LiteDatabase theDatabase;
    /// <summary>
    /// This is static, so each new instance's constructor clears it for every instance; while it is
    /// true, Open returns false before touching the handle.
    /// </summary>
    static bool _ForceStop;
    string myFolder;
    string dbPath;
    public Exception LastException;


    public EzLiteDB()
	{
        theDatabase = null;
        _ForceStop = false;
        myFolder = Environment.CurrentDirectory;
        dbPath = string.Empty;
    }

    public LiteDatabase dbEntity {  get { return theDatabase; } } 
    public LiteDatabase Raw { get { return theDatabase; } }

   




    public bool Open(string path,string dbName, string cfgParams, out Exception ex)
    {
        
        string s = Path.Combine(path, dbName);
        return Open(s, cfgParams, out ex);
    }


    public bool Open( string dbName, string cfgParams, out Exception ex)   
    {
        ex = null;
        // Path.Combine returns dbName unchanged when it is rooted, so an absolute path from the
        // three-argument overload is used as given.
        string xPath = Path.Combine(myFolder, dbName);
        if (_ForceStop) { return false; }
        if (theDatabase != null)
        {
            theDatabase.Dispose();
            theDatabase = null;
        }
        try
        {
            // cfgParams goes after Mode=Exclusive, so it can add further LiteDB connection
            // options.
            string cfg = "Filename =" + xPath + "; Mode=Exclusive;" + cfgParams;
            theDatabase = new LiteDatabase(cfg);
            dbPath = xPath;
        }
        catch (Exception exx) { theDatabase = null; ex = exx;  return false; }

        if (theDatabase == null) return false;
        return true;
    }

    ~EzLiteDB()
    {
        Close();
    }

    public void Close()
    {
        if (theDatabase != null)
        {
            theDatabase.Dispose();
        }
        theDatabase = null;
    }




    public EzTable<T> OpenTable<T>(string name) 
        { try
        {
            // If this throws, for example when theDatabase is still null because Open was never
            // called, the exception is stored in LastException and null is returned.
            return new EzTable<T>((LiteCollection<T>)theDatabase.GetCollection<T>(name));
        }
        catch(Exception ex)
            {
            LastException= ex;
            return null;
            }
        }



    }
