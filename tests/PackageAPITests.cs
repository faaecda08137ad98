/*
 * Tests PackageAPI with xUnit. xUnit builds a new class instance for each test, so every test gets
 * its own temporary directory. That directory holds two vendor keys, a template and a one-file
 * archive, and Dispose deletes it. The tests check keys, package info, listing, components, key
 * changes, validation levels, error and warning reporting, and repeated disposal.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

// Each test starts with a protected package p, signed with key, and an unprotected one u.
public class PackageAPITests : IDisposable {
  readonly PackageAPI.PackageAPI api = new PackageAPI.PackageAPI();
  readonly string dir = Directory.CreateTempSubdirectory().FullName;
  /// <summary>
  /// These are key file paths. otherKey serves as the wrong signing key in Components and as the
  /// replacement key in ChangeVendorKey.
  /// </summary>
  readonly string key, otherKey, package;

  string In(string name) => Path.Combine(dir, name);

  public PackageAPITests() {
    (key, otherKey, package) = (In("key.pem"), In("other.pem"), In("p"));
    api.generateVendorKey(key);
    api.generateVendorKey(otherKey);
    File.WriteAllText(In("t.txt"), "name=${NAME}\n");
    Directory.CreateDirectory(In("archive"));
    File.WriteAllText(In("archive/f.txt"), "data");
    Assert.True(api.createProtectedPackage(package, In("t.txt"), In("archive"), key, "NAME=p"));
    Assert.True(api.createUnprotectedPackage(In("u"), In("t.txt"), In("archive"), "NAME=u"));
  }

  public void Dispose() => Directory.Delete(dir, true);

  [Fact]
  public void Versions() => Assert.Equal(("1.0.0", "1.0.0-stub"), (api.getVersion(), api.getSdkVersion()));

  [Fact]
  public void VendorKeys() {
    string pem = api.exportPublicKey(key);
    // The expected hash is the lowercase hex SHA-256 of the exported PEM text's UTF-8 bytes.
    Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(pem))), api.exportPublicKeyHash(key));
    Assert.True(api.isValidVendorKey(key) && !api.isValidVendorKey(In("t.txt")));
  }

  [Fact]
  public void CreatePackages() {
    using var info = api.getPackageInfo(package);
    Assert.Equal(("p", "true", "false"), (info["name"], info["protected"], api.getPackageInfo(In("u"))["protected"]));
  }

  [Fact]
  public void ListPackages() {
    using var list = api.listPackages(dir);
    // The directory also holds keys, t.txt and archive, but only p and u count, with u listed
    // second.
    Assert.Equal((2, In("u"), "u"), (list.Count, list[1]["file"], list[1]["name"]));
  }

  [Fact]
  public void Components() {
    File.WriteAllText(In("c.json"), "{}");
    // This fails because p was signed with key, not otherKey.
    Assert.False(api.addComponent(package, In("c.json"), otherKey));
    Assert.True(api.addComponent(package, In("c.json"), key));
    Assert.Equal("{}", api.getJson(package, "c", key));
    Assert.True(api.removeComponent(package, "c", key) && api.validate(package, "full", "", ""));
    Assert.Throws<ApplicationException>(() => api.getJson(package, "c", key));
  }

  [Fact]
  public void ChangeVendorKey() {
    Assert.True(api.changeVendorKey(package, key, otherKey));
    Assert.True(api.validate(package, "full", otherKey, ""));
  }

  [Fact]
  public void Validate() {
    File.WriteAllText(In("auth.pem"), api.exportPublicKey(key));
    Assert.True(api.validate(package, "full", key, In("auth.pem")));
    // "deep" is rejected as a level, and the unprotected u fails full validation.
    Assert.False(api.validate(package, "deep", "", "") || api.validate(In("u"), "full", "", ""));
    // Latin1 maps each byte to one char and back, so the file stays byte-for-byte the same except
    // "data" becomes the same-length "dat4". Basic validation still passes, but full validation
    // catches the change.
    File.WriteAllText(package, File.ReadAllText(package, Encoding.Latin1).Replace("data", "dat4"), Encoding.Latin1);
    Assert.True(api.validate(package, "basic", "", ""));
    Assert.False(api.validate(package, "full", "", ""));
  }

  [Fact]
  public void ErrorsAndWarnings() {
    Assert.False(api.validate(In("none"), "basic", "", ""));
    Assert.Contains("none", api.getLastError());
    // A successful call clears the previous error.
    Assert.True(api.isValidVendorKey(key) && api.getLastError() == "");
    api.listPackages(dir);
    Assert.Contains(api.getWarnings(), w => w.Contains("t.txt"));
    // A null path throws rather than returning false.
    Assert.Throws<ArgumentNullException>(() => api.getPackageInfo(null));
  }

  [Fact]
  public void NativeObjectsAreFreedOnce() {
    // Disposing the api and the warnings object twice must not throw.
    var warnings = api.getWarnings();
    api.Dispose();
    api.Dispose();
    warnings.Dispose();
    warnings.Dispose();
  }
}
