using UMD.HCIL.Piccolo;

/// <summary>
/// The licence state that the cloud reads: 0 while this copy is not activated (trial words and
/// watermark), 1 once LicenseValidator finds a matching license.
/// </summary>
internal static class CanvasHelper
{
	/// <summary>
	/// The program's product code; the validator hashes the hardware ids with it.
	/// </summary>
	internal const int ProductCode = 7411;

	/// <summary>
	/// The trial text the cloud also adds as words.
	/// </summary>
	internal static readonly string WatermarkText = StringTable.GetString(-123695193);

	private static int licenseState = 0;

	internal static void CheckLicense(PCanvas canvas)
	{
		LicenseValidator validator = new LicenseValidator();
		validator.SetKey(ProductCode);
		licenseState = validator.NeedsActivation() ? 1 : 0;
		canvas.Invalidate();
	}

	internal static int LicenseState()
	{
		return licenseState;
	}
}
