// Stand-in for the package SDK's native class PackageAPI, which can't be had here.
#pragma once
#include <map>
#include <stdexcept>
#include <string>
#include <vector>

class PackageAPI {
public:
  std::string getVersion() { return "1.0.0"; }
  std::string getSdkVersion() { return "1.0.0-stub"; }
  bool validate(const std::string &packageFile, const std::string &validationLevel, const std::string &vendorKeyFile, const std::string &authKeyFile) { throw std::logic_error("not implemented"); }
  std::map<std::string, std::string> getPackageInfo(const std::string &packageFile) { throw std::logic_error("not implemented"); }
  std::vector<std::map<std::string, std::string> > listPackages(const std::string &folder) { throw std::logic_error("not implemented"); }
  bool generateVendorKey(const std::string &vendorKeyFile) { throw std::logic_error("not implemented"); }
  bool isValidVendorKey(const std::string &vendorKeyFile) { throw std::logic_error("not implemented"); }
  std::string exportPublicKey(const std::string &vendorKeyFile) { throw std::logic_error("not implemented"); }
  std::string exportPublicKeyHash(const std::string &vendorKeyFile) { throw std::logic_error("not implemented"); }
  bool createUnprotectedPackage(const std::string &packageFile, const std::string &packageTemplateFile, const std::string &archiveFolder, const std::string &packageVariables) { throw std::logic_error("not implemented"); }
  bool createProtectedPackage(const std::string &packageFile, const std::string &packageTemplateFile, const std::string &archiveFolder, const std::string &vendorPrivateKeyFile, const std::string &packageVariables) { throw std::logic_error("not implemented"); }
  bool addComponent(const std::string &packageFile, const std::string &compFile, const std::string &vendorPrivateKeyFile) { throw std::logic_error("not implemented"); }
  bool removeComponent(const std::string &packageFile, const std::string &compCanonicalName, const std::string &vendorKeyFile) { throw std::logic_error("not implemented"); }
  std::string getJson(const std::string &packageFile, const std::string &compCanonicalName, const std::string &vendorKeyFile) { throw std::logic_error("not implemented"); }
  bool changeVendorKey(const std::string &packageFile, const std::string &vendorKeyFile, const std::string &newVendorKeyFile) { throw std::logic_error("not implemented"); }
  std::string getLastError() { throw std::logic_error("not implemented"); }
  std::vector<std::string> getWarnings() { throw std::logic_error("not implemented"); }
};
