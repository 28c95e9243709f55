/*
 * Starts the application by opening the file named by the first command-line argument, or an empty
 * name, in a CloudHostForm and running that form. MatrixSurrogate lets a drawing Matrix be
 * serialized as its six elements and rebuilt from them.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

static class Program {
	/// <summary>
	/// The main entry point for the application.
	/// </summary>
	[STAThread]
	static void Main(string[] args) {
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault(false);
		string argument = string.Empty;
		if (args.Length > 0) argument = args[0];
		CloudHostForm form = new CloudHostForm();
		form.OpenFile(argument);
		Application.Run(form);
	}
}

public sealed class MatrixSurrogate : ISerializationSurrogate {
	public void GetObjectData(object obj, SerializationInfo info, StreamingContext context) {
		System.Drawing.Drawing2D.Matrix matrix = (System.Drawing.Drawing2D.Matrix)obj;
		info.AddValue(StringTable.GetString(-123696855), matrix.Elements);
	}

	public object SetObjectData(object obj, SerializationInfo info, StreamingContext context,
								  ISurrogateSelector selector)  {
		float[] elements =  (float[])info.GetValue(StringTable.GetString(-123696855), typeof(System.Array));
		// The elements come back in the order the matrix gave them, so indexes 0 to 5 feed the
		// constructor's six parameters directly.
		return new System.Drawing.Drawing2D.Matrix(elements[0], elements[1], elements[2], elements[3], elements[4], elements[5]);
	}
}
