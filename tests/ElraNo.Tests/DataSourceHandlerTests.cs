namespace ElraNo.Tests
{
}
