namespace DravaVo.Droid
{
	/// <summary>
	/// This class is dynamically generated. Do not modify.
	/// </summary>
	public partial class Resource
	{
		public partial class Style
		{
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
	}
}
