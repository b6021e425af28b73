using Xunit;
public class Smoke { [Fact] public void Runs() { Assert.Equal("TXT File", Sharp.Utilities.FileSystemHelper.GetTypeDescription("txt")); } }
