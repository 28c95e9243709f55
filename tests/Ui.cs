using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs all WinForms work of the tests on one STA thread, as the program runs on its UI thread.
/// </summary>
internal static class Ui
{
	private static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();

	static Ui()
	{
		// Mono's file dialog opens in the folder it kept from an earlier run, and when that folder is
		// gone it asks again and again for its fallback Desktop folder: forget it, so it starts here.
		typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("RemoveClassValue").Invoke(null, new object[] { "FileDialog", "LastFolder" });
		Thread thread = new Thread(delegate () { foreach (Action a in work.GetConsumingEnumerable()) a(); });
		thread.IsBackground = true;
		thread.SetApartmentState(ApartmentState.STA);
		thread.Start();
	}

	public static void Run(Action action)
	{
		Exception error = null;
		using (ManualResetEventSlim done = new ManualResetEventSlim())
		{
			work.Add(delegate () { try { action(); } catch (Exception x) { error = x; } finally { done.Set(); } });
			done.Wait();
		}
		if (error != null) throw new Exception(error.Message, error);
	}

	/// <summary>Processes window messages and timers for the given time, or until the condition holds.</summary>
	public static bool Pump(int milliseconds, Func<bool> until = null)
	{
		DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
		while (DateTime.Now < end)
		{
			Application.DoEvents();
			if (until != null && until()) return true;
			Thread.Sleep(5);
		}
		return until == null || until();
	}

	/// <summary>Starts the program as Program.Main does, with an empty argument, and shows its window.</summary>
	public static CloudHostForm StartProgram()
	{
		// The program has one window; the tests start many, so the one static watermark is taken
		// off the window an earlier test left it on.
		((UMD.HCIL.Piccolo.PNode)typeof(WordCloud).GetField("watermark", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).RemoveFromParent();
		CloudHostForm form = new CloudHostForm();
		form.OpenFile(string.Empty);
		form.Show();
		Pump(200);
		return form;
	}
}
