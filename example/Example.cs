/*
 * Builds a throwaway package from files in a fresh temporary directory, then prints its info, the
 * stored settings JSON and a full validation result. The template holds a ${NAME} placeholder that
 * is paired with the "NAME=demo" argument.
 */
#:project ../src/PackageAPI.csproj

string dir = Directory.CreateTempSubdirectory().FullName;
string In(string name) => Path.Combine(dir, name);
string package = In("demo.pkg"), key = In("vendor.pem");
File.WriteAllText(In("template.txt"), "name=${NAME}\n");
Directory.CreateDirectory(In("archive"));
File.WriteAllText(In("archive/readme.txt"), "hello");
File.WriteAllText(In("settings.json"), "{\"level\": 3}");

using var api = new PackageAPI.PackageAPI();
// The key must exist before the package is signed with it, and the package before a component is
// added. The || chain stops at the first false, so getLastError describes that failed step.
if (!api.generateVendorKey(key) || !api.createProtectedPackage(package, In("template.txt"), In("archive"), key, "NAME=demo") ||
    !api.addComponent(package, In("settings.json"), key))
  throw new Exception(api.getLastError());
foreach (var entry in api.getPackageInfo(package)) Console.WriteLine($"{entry.Key} = {entry.Value}");
Console.WriteLine(api.getJson(package, "settings", key));
Console.WriteLine("full validation: " + api.validate(package, "full", "", ""));
