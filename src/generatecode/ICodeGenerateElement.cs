namespace ElraNo.net.obteren.arrow.generatecode
{
	/// <summary>
	/// Mixin used to generate the code
	/// </summary>
	public interface ICodeGenerateElement
	{
		void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor);
	}
}
