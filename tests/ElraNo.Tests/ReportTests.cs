namespace ElraNo.Tests
{
    public class ReportTests
    {
    }
}
