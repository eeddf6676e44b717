namespace ElraNo.Tests
{
    public class DocxToolsTests
    {
    }
}
