// Runs under Mono with Xvfb, started by SupportWindowTests: drives the support window's handlers
// that need no password and prints what they did, one "name: result" line each. Every dialog that
// a handler opens is recorded and closed (cancelled) by a timer, so no password is ever entered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Main starts a 200 ms sweep timer and then runs each scenario through run, which clears mSeen,
/// turns any exception into the result and prints one line. control, enabled and click reach the
/// window's private fields and handlers by reflection. While a handler shows a modal dialog, that
/// dialog's own message loop keeps the timer ticking, so sweep can record the dialog into mSeen and
/// close it. The call then returns, and the scenario reports what sweep saw.
/// </summary>
public static class SupportWindowDriver
{
    /// <summary>
    /// Holds the dialogs that sweep records during the current scenario, one "type [title] text"
    /// entry each; run empties it before each scenario.
    /// </summary>
    private static readonly List<string> mSeen = new List<string>();
    private static Form mWindow;

    [STAThread]
    public static void Main()
    {
        // This is a Windows Forms timer, so it ticks on the UI thread whenever messages are
        // pumped, including inside a dialog's modal loop.
        Timer vSweeper = new Timer() { Interval = 200 };
        vSweeper.Tick += sweep;
        vSweeper.Start();

        run("start", () =>
        {
            Server.Program.Main();
            // The result is the list of dialogs that the program's startup opened.
            return string.Join(" / ", mSeen);
        });

        // The window is shown without a message loop of its own; only the dialogs' loops pump
        // messages for the sweep.
        mWindow = new Server.SulLordaliaSupport();
        mWindow.Show();

        // Whitespace-only text, to show whether the two buttons count it as empty.
        run("blank", () => { control("SQLRichTextBox").Text = "  \n  "; return enabled("SQLButton") + " " + enabled("TableButton"); });
        run("text", () => { control("SQLRichTextBox").Text = "SELECT 1"; return enabled("SQLButton") + " " + enabled("TableButton"); });
        run("table-update", () => click("TableButton_Click", "update SdTransactions set SalesReconID = NULL"));
        run("table-select", () => click("TableButton_Click", "SELECT * FROM SdSalesRecon"));
        run("comms", () => new Server.SuhVerifyComms().Controls[0].Text);
        // "busy" tells whether any of the window's direct controls is still disabled after the
        // handler returns.
        run("checkrates", () => click("buttonCheckRates_Click", null) + " / busy " + mWindow.Controls.Cast<Control>().Any(C => !C.Enabled));

        // Behind the super password: the day-end reversal's sequence reset, its value as JSON text.
        run("sequence", () =>
        {
            Infrastructure.Common.Structs.DBParamOLD PI = new Infrastructure.Common.Structs.DBParamOLD();
            PI.Name = "@SalesReconID";
            PI.DBType = System.Data.DbType.Int32;
            // The value goes in as JSON text, so 57 is passed as the string "57" against an Int32
            // parameter.
            PI.Value = Newtonsoft.Json.JsonConvert.SerializeObject(57);
            int vChanged = SdlBase.Legacy2API.SetDataSet2("UPDATE SsSequences SET NextValue = @SalesReconID WHERE TableName = 'SdSalesRecon'", new List<Infrastructure.Common.Structs.DBParamOLD>() { PI });
            System.Data.DataTable T = SdlBase.SdlDB.GetDataSetTable(SdlBase.Legacy2API.GetDataSet1("SELECT NextValue FROM SsSequences WITH (NOLOCK) WHERE TableName = 'SdSalesRecon'").Result);
            // Prints the count of changed rows, the count of rows read back, and the stored value
            // as SQLGetId reads it.
            return vChanged + " " + T.Rows.Count + " " + SdlBase.SdlDB.SQLGetId(T.Rows[0][0]);
        });
        // Whatever the legacy API does with an unknown column is printed, whether a row count or a
        // caught exception.
        run("bad-query", () => SdlBase.SdlDB.GetDataSetTable(SdlBase.Legacy2API.GetDataSet1("SELECT NoSuchColumn FROM SsSequences").Result).Rows.Count.ToString());
    }

    private static void run(string pName, Func<string> pScenario)
    {
        mSeen.Clear();
        string vResult;

        try
        {
            vResult = pScenario();
        }
        catch (Exception Ex)
        {
            // The exception text holds its type, message and stack; line breaks are flattened
            // below so each scenario stays on one line.
            vResult = "exception " + Ex;
        }

        Console.WriteLine(pName + ": " + vResult.Replace("\n", " "));
    }

    private static Control control(string pName)
    {
        // When no such field exists, GetField returns null and GetValue throws; run catches that.
        return (Control)typeof(Server.SulLordaliaSupport).GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mWindow);
    }

    private static string enabled(string pName)
    {
        return control(pName).Enabled ? "enabled" : "disabled";
    }

    private static string click(string pHandler, string pText)
    {
        if (pText != null)
        {
            control("SQLRichTextBox").Text = pText;
        }

        // The handler gets the window as sender and empty arguments, matching the (object,
        // EventArgs) signature; the dialogs it opened are then read from mSeen.
        typeof(Server.SulLordaliaSupport).GetMethod(pHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mWindow, new object[] { mWindow, EventArgs.Empty });
        return string.Join(" / ", mSeen);
    }

    /// <summary>
    /// Records and cancels every open window but the one under test.
    /// </summary>
    private static void sweep(object sender, EventArgs e)
    {
        // The forms are copied to a list first, because closing one changes Application.OpenForms
        // during the loop.
        foreach (Form F in Application.OpenForms.Cast<Form>().ToList())
        {
            if (F == mWindow || !F.Visible)
            {
                continue;
            }

            // msgbox_text is looked up by name on each dialog's type; where it is absent, only the
            // type and title are recorded.
            FieldInfo vText = F.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            mSeen.Add(F.GetType().Name + " [" + F.Text + "]" + (vText == null ? "" : " " + vText.GetValue(F)));
            F.Close();
        }
    }
}
