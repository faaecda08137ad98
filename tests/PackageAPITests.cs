using Xunit;

public class PackageAPITests {
  [Fact]
  public void Versions() {
    using var api = new PackageAPI.PackageAPI();
    Assert.Equal("1.0.0", api.getVersion());
    Assert.Equal("1.0.0-stub", api.getSdkVersion());
  }
}
