/*
 * Starts the program and checks that its window is visible, the cloud is the canvas layer's first
 * child with 4500×3000 bounds, and the license state is 0.
 */
using System.Drawing;
using Xunit;

public class StartupTests
{
	[Fact]
	public void ProgramStartsWithTheDefaultShapeInTrialMode()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				Assert.True(form.Visible);
				Assert.Same(WordCloud.CloudRoot, form.Canvas.Layer.ChildrenReference[0]);
				Assert.Equal(new RectangleF(0, 0, 4500, 3000), WordCloud.CloudRoot.Bounds);
				Assert.Equal(0, CanvasHelper.LicenseState());
			}
		});
	}
}
