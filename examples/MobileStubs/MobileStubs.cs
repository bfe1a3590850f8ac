// Shows what the mobile stubs offer: their constants, and constructors that throw by design.
using System;
using com.torrimex.mobilestubs;

class MobileStubs
{
    static void Main()
    {
        // The constants are read statically, with no instance needed.
        Console.WriteLine("SPLITTER_STYLE_HORIZONTAL = " + MgSplitContainer.SPLITTER_STYLE_HORIZONTAL);
        Console.WriteLine("SPLITTER_WIDTH = " + MgSplitContainer.SPLITTER_WIDTH);
        Construct("MgRadioPanel", () => new MgRadioPanel());
        Construct("MgSplitContainer", () => new MgSplitContainer());
    }

    /// <summary>
    /// Any exception is caught and reported by its full type name, so a throwing constructor does
    /// not stop the next call.
    /// </summary>
    static void Construct(string name, Func<object> create)
    {
        try
        {
            // The instance is discarded; only whether construction succeeds matters.
            create();
            Console.WriteLine("new " + name + "() gave an instance");
        }
        catch (Exception e)
        {
            Console.WriteLine("new " + name + "() throws " + e.GetType().FullName);
        }
    }
}
