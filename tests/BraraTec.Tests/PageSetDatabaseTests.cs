/*
 * Opens a LiteDB file in a new temporary folder for each test. The file holds an index table and a
 * page-set table, each with a unique key on the lowercased Name. The tests replay the main
 * window's save, load, rename, paste, delete and search steps through EzTable. Saving writes one
 * row to each table, and loading fetches the page set by its Name field. Dispose closes the
 * database and then deletes the folder.
 */
using BraraTec;
using tons;
using Xunit;

namespace BraraTec.Tests;

/// <summary>
/// The page-set database as MainWindow_Loaded opens it, driven by the calls MainWindow's Save and
/// Load and the DB browser make.
/// </summary>
public class PageSetDatabaseTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own folder and database
    /// file.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly EzLiteDB theDatabase = new EzLiteDB();
    readonly EzTable<clsPagesCollection> dbMacros;
    readonly EzTable<clsMacroIndex> dbIndex;

    public PageSetDatabaseTests()
    {
        Assert.True(theDatabase.Open(Path.Combine(folder, "tons.dat"), "Password=DB_PASSWORD_PLACEHOLDER", out _));
        dbMacros = theDatabase.OpenTable<clsPagesCollection>("TableMacros");
        // Lowercasing the key makes names that differ only in case collide. Update also uses this
        // key to find the stored row.
        dbMacros.SetPrimaryKey(x => x.Name.ToLower(), true);
        dbIndex = theDatabase.OpenTable<clsMacroIndex>("TableIndex");
        dbIndex.SetPrimaryKey(x => x.Name.ToLower(), true);
    }

    public void Dispose()
    {
        theDatabase.Close();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Builds a 200-page set with page 7 given an image. The image wait is twice the command wait,
    /// so 70 gives 140.
    /// </summary>
    static clsPagesCollection NewSet(string image, string canOut, int commandWait)
    {
        var pages = new clsPagesCollection();
        pages.CreatePages(200);
        pages.GetPage(7).ImagePath = image;
        pages.TxtCANidOutput = canOut;
        pages.CommandWaitPeriod = commandWait;
        pages.ImageWaitPeriod = commandWait * 2;
        return pages;
    }

    // btnSaveMacros_Click after the dialogs have chosen the name.
    void Save(clsPagesCollection thePages, string name, bool bReplaceOriginal)
    {
        var selected = new clsMacroIndex { Name = name, CreationDay = ExtTools.GetDateTimeString(DateTime.Now, true) };
        // On replace, Update finds the stored row through the lowercased name and copies that
        // row's Id into the item. A set loaded from another row therefore overwrites the named
        // row.
        if (bReplaceOriginal)
        {
            dbIndex.Update(selected);
            thePages.Name = name;
            dbMacros.Update(thePages);
        }
        else
        {
            dbIndex.Add(selected);
            thePages.Name = name;
            // An Id of 0 makes Insert assign a new Id, so a set that was loaded earlier is added
            // as a new row and does not overwrite its source.
            thePages.Id = 0;
            dbMacros.Add(thePages);
        }
    }

    // btnLoadMacros_Click.
    clsPagesCollection Load(string name) => dbMacros.Find("Name", name).First();

    [Fact]
    public void SaveThenLoad_GivesBackPagesCanIdsAndWaits()
    {
        Save(NewSet("#img\\logo.png", "0X0123", 70), "Demo", false);

        var loaded = Load("Demo");

        Assert.Equal("#img\\logo.png", loaded.GetPage(7).ImagePath);
        Assert.Equal(7, loaded.GetPage(7).PageNo);
        Assert.Equal(200, loaded.Pages.Count);
        Assert.Equal("0X0123", loaded.TxtCANidOutput);
        Assert.Equal(70, loaded.CommandWaitPeriod);
        Assert.Equal(140, loaded.ImageWaitPeriod);
    }

    [Fact]
    public void SaveWithReplace_AfterLoadingAnotherSet_ReplacesOnlyTheNamedRow()
    {
        Save(NewSet("a.png", "0X0001", 10), "First", false);
        Save(NewSet("b.png", "0X0002", 20), "Second", false);
        // Keeping Second's Id lets the test check that replacing the set does not change it.
        int secondId = Load("Second").Id;

        var thePages = Load("First");
        thePages.GetPage(7).ImagePath = "c.png";
        // thePages still carries First's Id, but the key lookup for "second" swaps in Second's Id.
        // First's row stays unchanged.
        Save(thePages, "Second", true);

        // Replacing added no rows, so each table still holds two.
        Assert.Equal(2, dbMacros.FindAll().Count);
        Assert.Equal(2, dbIndex.FindAll().Count);
        Assert.Equal("c.png", Load("Second").GetPage(7).ImagePath);
        Assert.Equal(secondId, Load("Second").Id);
        Assert.Equal("a.png", Load("First").GetPage(7).ImagePath);
    }

    [Fact]
    public void Rename_MovesBothRowsToTheNewName()
    {
        Save(NewSet("a.png", "0X0001", 10), "Old", false);

        // OnContextMenuRename
        var resultA = dbIndex.Find("Name", "Old").First();
        resultA.Name = "New";
        // No row has the key "new" yet, so Update falls back to the item's own Id, which still
        // points to Old's row, and renames that row.
        Assert.True(dbIndex.Update(resultA));
        var resultB = dbMacros.Find("Name", "Old").First();
        resultB.Name = "New";
        Assert.True(dbMacros.Update(resultB));

        Assert.Empty(dbIndex.Find("Name", "Old"));
        Assert.Empty(dbMacros.Find("Name", "Old"));
        Assert.Single(dbIndex.Find("Name", "New"));
        Assert.Equal("a.png", Load("New").GetPage(7).ImagePath);
    }

    // OnContextMenuPaste
    void Paste(string from, string to, bool bReplaceOriginal)
    {
        var resultA = dbIndex.Find("Name", from).First();
        var resultB = dbMacros.Find("Name", from).First();
        if (bReplaceOriginal)
        {
            // Deleting the target first keeps the insert below from hitting the unique name key.
            dbIndex.Delete("Name", to);
            dbMacros.Delete("Name", to);
        }
        resultA.Name = to;
        // Resetting the Id to 0 makes the insert create a new row instead of overwriting the
        // source.
        resultA.Id = 0;
        dbIndex.Insert(resultA);
        resultB.Name = to;
        resultB.Id = 0;
        dbMacros.Insert(resultB);
    }

    [Fact]
    public void CopyPaste_AddsARowWithItsOwnId_AndReplaceRemovesTheOldHolder()
    {
        Save(NewSet("a.png", "0X0001", 10), "Source", false);
        Save(NewSet("b.png", "0X0002", 20), "Taken", false);

        Paste("Source", "Copy", false);
        Assert.NotEqual(Load("Source").Id, Load("Copy").Id);
        Assert.Equal("a.png", Load("Copy").GetPage(7).ImagePath);

        Paste("Source", "Taken", true);
        Assert.Single(dbMacros.Find("Name", "Taken"));
        Assert.Single(dbIndex.Find("Name", "Taken"));
        Assert.Equal("a.png", Load("Taken").GetPage(7).ImagePath);
        // The three sets are Source, Copy and the new Taken. The old Taken was deleted.
        Assert.Equal(3, dbMacros.FindAll().Count);
    }

    [Fact]
    public void Delete_RemovesTheSetFromBothTables()
    {
        Save(NewSet("a.png", "0X0001", 10), "Gone", false);

        // Each table is cleared on its own, so a set is only fully gone after both calls.
        dbIndex.Delete("Name", "Gone");
        dbMacros.Delete("Name", "Gone");

        Assert.Empty(dbIndex.FindAll());
        Assert.Empty(dbMacros.FindAll());
    }

    [Fact]
    public void Search_FillsLastEnumsWithAllPrefixOrSuffixMatches()
    {
        foreach (var name in new[] { "abc1", "xabc", "other" })
            Save(NewSet("a.png", "0X0001", 10), name, false);

        dbIndex.FindAll();
        Assert.Equal(3, dbIndex.LastEnums.Count);

        // SearchDb("abc*") and SearchDb("*abc")
        dbIndex.Find(x => x.Name.StartsWith("abc"));
        // StartsWith("abc") leaves out "xabc". Each Find replaces LastEnums with its own matches.
        Assert.Equal(new[] { "abc1" }, dbIndex.LastEnums.Select(x => x.Name));
        dbIndex.Find(x => x.Name.EndsWith("abc"));
        Assert.Equal(new[] { "xabc" }, dbIndex.LastEnums.Select(x => x.Name));
    }

    [Fact]
    public void NameDifferingOnlyInCase_IsRefused()
    {
        Save(NewSet("a.png", "0X0001", 10), "Demo", false);

        // "DEMO" lowercases to the same key as "Demo", so the unique index throws in both tables.
        Assert.Throws<LiteDB.LiteException>(() => dbIndex.Add(new clsMacroIndex { Name = "DEMO" }));
        Assert.Throws<LiteDB.LiteException>(() => dbMacros.Add(new clsPagesCollection { Name = "DEMO" }));
    }
}
