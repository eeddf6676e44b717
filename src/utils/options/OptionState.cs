namespace ElraNo.net.obteren.arrow.utils.options
{
	///<summary>OptionState (compatibility with .NET 2.0)</summary>
	public enum OptionState
	{
		True,
		False,
		NotSet,
	}
}
