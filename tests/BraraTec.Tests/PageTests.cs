/*
 * Works on single pages of a new 200-page set. It checks the macros a page sends, pasting one
 * page's content into another page, clearing a page, and how page numbers past the end are
 * handled.
 */
using BraraTec;
using Xunit;

namespace BraraTec.Tests;

/// <summary>
/// Pages as Send Page and the page tree's Clear, Copy and Paste use them.
/// </summary>
public class PageTests
{
    static clsPagesCollection NewSet()
    {
        var thePages = new clsPagesCollection();
        thePages.CreatePages(200);
        return thePages;
    }

    [Fact]
    public void GetMacros_PictureUnderProgramFolder_SelectsWaitsLoadsWaits_AndMissingPictureGivesNone()
    {
        // The file gets a unique name under the program folder so that the page's "#" path points
        // to a real file. Its content is a single byte.
        string full = Path.Combine(AppContext.BaseDirectory, "page_" + Guid.NewGuid().ToString("N") + ".png");
        File.WriteAllBytes(full, new byte[] { 0 });
        var thePages = NewSet();
        thePages.CommandWaitPeriod = 30;
        thePages.ImageWaitPeriod = 90;
        // SetImageToPage stores a path under the program folder as "#" plus the relative part.
        thePages.GetPage(12).ImagePath = "#" + full.Substring(AppContext.BaseDirectory.Length);
        try
        {
            // The expected order is: select page 12, wait the command period of 30, load the full
            // path with "#" expanded, then wait the image period of 90.
            Assert.Equal(new[] { "atf3=(12)", "@W30", "@L" + full, "@W90" },
                thePages.GetPage(12).GetMacros(thePages.CommandWaitPeriod, thePages.ImageWaitPeriod));
        }
        finally
        {
            File.Delete(full);
        }
        // Once the picture is deleted, the page gives no macros at all, not even the select and
        // wait lines.
        Assert.Empty(thePages.GetPage(12).GetMacros(thePages.CommandWaitPeriod, thePages.ImageWaitPeriod));
    }

    [Fact]
    public void PasteCopiesContentIntoItsOwnPage_AndClearEmptiesIt()
    {
        var thePages = NewSet();
        clsPageContent p = thePages.GetPage(3);
        p.ImagePath = "a.png";
        p.Macros.Add("atd2=()");

        // OnTvMenuPaste
        thePages.GetPage(18).Copy(ref p);
        // Clearing the source's list afterwards shows that the pasted page holds its own copy of
        // the list.
        p.Macros.Clear();

        var pasted = thePages.GetPage(18);
        // The pasted page keeps its own number, 18, not the source's 3.
        Assert.Equal(18, pasted.PageNo);
        Assert.Equal("a.png", pasted.ImagePath);
        Assert.Equal(new[] { "atd2=()" }, pasted.Macros);

        // OnTvMenuClear
        pasted.Reset(18);
        Assert.Equal(string.Empty, pasted.ImagePath);
        Assert.Empty(pasted.Macros);
    }

    [Fact]
    public void GetPage_PastTheLastPage_GivesTheLastPage()
    {
        var thePages = NewSet();

        // Index 205 is past the last index, 199, so it returns the very same object as page 199.
        Assert.Same(thePages.GetPage(199), thePages.GetPage(205));
    }
}
