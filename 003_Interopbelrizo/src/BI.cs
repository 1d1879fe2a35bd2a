namespace Interop.belrizo
{
	internal static class BI
	{
		/// <summary>
		/// Sizes match the buffers the flash module fills, so the StringBuilders passed to it need
		/// at least this capacity.
		/// </summary>
		internal const int BI_MAX_PATH = 256;

		internal const int BI_MAX_MODEL_NAME = 80;

		internal const int BI_MAX_PART_NUMBER = 9;

		internal const int BI_MAX_SMI_FLAG = 1;
	}
}
