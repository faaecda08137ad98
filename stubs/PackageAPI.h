// Stand-in for the package SDK's class PackageAPI, which can't be had here: it does the SDK's
// work with OpenSSL (Ed25519, SHA-256). The README gives its file formats.
#pragma once
#include <filesystem>
#include <fstream>
#include <map>
#include <memory>
#include <set>
#include <sstream>
#include <stdexcept>
#include <string>
#include <vector>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/sha.h>

namespace sdk_stub {
using namespace std;
typedef map<string, string> StringMap;

class PackageAPI {
public:
  string getVersion() { return "1.0.0"; }
  string getSdkVersion() { return "1.0.0-stub"; }

  bool validate(const string &packageFile, const string &validationLevel, const string &vendorKeyFile, const string &authKeyFile) {
    return attempt([&] {
      StringMap e = readPackage(packageFile);
      if (validationLevel != "basic" && validationLevel != "full") throw runtime_error("unknown validation level " + validationLevel);
      if (validationLevel == "full" && !signature(e, nullptr)) throw runtime_error(packageFile + " has no valid signature");
      if (!vendorKeyFile.empty()) checkSigner(e, loadKey(vendorKeyFile));
      if (!authKeyFile.empty()) checkSigner(e, readKey(readFile(authKeyFile), false));
    });
  }

  StringMap getPackageInfo(const string &packageFile) {
    StringMap e = readPackage(packageFile), info;
    istringstream lines(e["manifest"]);
    for (string line; getline(lines, line);)
      if (line.find('=') != string::npos) info[line.substr(0, line.find('='))] = line.substr(line.find('=') + 1);
    info["protected"] = e.count("publicKey") ? "true" : "false";
    return info;
  }

  vector<StringMap> listPackages(const string &folder) {
    warnings.clear();
    set<string> files;
    for (auto &f : filesystem::directory_iterator(folder))
      if (f.is_regular_file()) files.insert(f.path().string());
    vector<StringMap> packages;
    for (auto &file : files) {
      try {
        packages.push_back(getPackageInfo(file));
        packages.back()["file"] = file;
      } catch (const exception &e) {
        warnings.push_back(e.what());
      }
    }
    return packages;
  }

  bool generateVendorKey(const string &vendorKeyFile) {
    return attempt([&] {
      Key key(EVP_PKEY_Q_keygen(nullptr, nullptr, "ED25519"), EVP_PKEY_free);
      if (!key) throw runtime_error("cannot generate a key");
      writeFile(vendorKeyFile, pem(key, true));
    });
  }

  bool isValidVendorKey(const string &vendorKeyFile) {
    return attempt([&] { loadKey(vendorKeyFile); });
  }

  string exportPublicKey(const string &vendorKeyFile) {
    return pem(loadKey(vendorKeyFile), false);
  }

  string exportPublicKeyHash(const string &vendorKeyFile) {
    string text = exportPublicKey(vendorKeyFile), hex;
    unsigned char digest[SHA256_DIGEST_LENGTH];
    EVP_Digest(text.data(), text.size(), digest, nullptr, EVP_sha256(), nullptr);
    for (unsigned char c : digest) hex += {"0123456789abcdef"[c >> 4], "0123456789abcdef"[c & 15]};
    return hex;
  }

  bool createUnprotectedPackage(const string &packageFile, const string &packageTemplateFile, const string &archiveFolder, const string &packageVariables) {
    return attempt([&] { save(packageFile, build(packageTemplateFile, archiveFolder, packageVariables, false), ""); });
  }

  bool createProtectedPackage(const string &packageFile, const string &packageTemplateFile, const string &archiveFolder, const string &vendorPrivateKeyFile, const string &packageVariables) {
    return attempt([&] { save(packageFile, build(packageTemplateFile, archiveFolder, packageVariables, true), vendorPrivateKeyFile); });
  }

  bool addComponent(const string &packageFile, const string &compFile, const string &vendorPrivateKeyFile) {
    return attempt([&] {
      StringMap e = open(packageFile, vendorPrivateKeyFile);
      e["component:" + filesystem::path(compFile).stem().string()] = readFile(compFile);
      save(packageFile, e, vendorPrivateKeyFile);
    });
  }

  bool removeComponent(const string &packageFile, const string &compCanonicalName, const string &vendorKeyFile) {
    return attempt([&] {
      StringMap e = open(packageFile, vendorKeyFile);
      if (!e.erase("component:" + compCanonicalName)) throw runtime_error("no component " + compCanonicalName);
      save(packageFile, e, vendorKeyFile);
    });
  }

  string getJson(const string &packageFile, const string &compCanonicalName, const string &vendorKeyFile) {
    StringMap e = open(packageFile, vendorKeyFile);
    if (!e.count("component:" + compCanonicalName)) throw runtime_error("no component " + compCanonicalName);
    return e["component:" + compCanonicalName];
  }

  bool changeVendorKey(const string &packageFile, const string &vendorKeyFile, const string &newVendorKeyFile) {
    return attempt([&] {
      StringMap e = open(packageFile, vendorKeyFile);
      if (!e.count("publicKey")) throw runtime_error(packageFile + " is not protected");
      save(packageFile, e, newVendorKeyFile);
    });
  }

  string getLastError() { return lastError; }
  vector<string> getWarnings() { return warnings; }

#ifndef SWIG
private:
  typedef shared_ptr<EVP_PKEY> Key;
  string lastError;
  vector<string> warnings;

  template <class Work> bool attempt(Work work) {
    lastError.clear();
    try {
      work();
      return true;
    } catch (const exception &e) {
      lastError = e.what();
      return false;
    }
  }

  static string readFile(const string &file) {
    ifstream in(file, ios::binary);
    if (!in) throw runtime_error("cannot read " + file);
    return string(istreambuf_iterator<char>(in), {});
  }

  static void writeFile(const string &file, const string &data) {
    if (!(ofstream(file, ios::binary) << data)) throw runtime_error("cannot write " + file);
  }

  static Key loadKey(const string &file) {
    return readKey(readFile(file), true);
  }

  static Key readKey(const string &text, bool isPrivate) {
    BIO *bio = BIO_new_mem_buf(text.data(), (int)text.size());
    Key key(isPrivate ? PEM_read_bio_PrivateKey(bio, nullptr, nullptr, nullptr) : PEM_read_bio_PUBKEY(bio, nullptr, nullptr, nullptr), EVP_PKEY_free);
    BIO_free(bio);
    if (!key) throw runtime_error(isPrivate ? "not a private key" : "not a public key");
    return key;
  }

  static string pem(const Key &key, bool isPrivate) {
    BIO *bio = BIO_new(BIO_s_mem());
    isPrivate ? PEM_write_bio_PrivateKey(bio, key.get(), nullptr, nullptr, 0, nullptr, nullptr) : PEM_write_bio_PUBKEY(bio, key.get());
    char *data;
    long size = BIO_get_mem_data(bio, &data);
    string text(data, size);
    BIO_free(bio);
    return text;
  }

  static void checkSigner(StringMap &e, const Key &key) {
    if (pem(key, false) != e["publicKey"]) throw runtime_error("the key did not sign the package");
  }

  // The signature, last in name order, covers all the other entries.
  static string serialize(const StringMap &e, bool withSignature) {
    string out;
    for (auto &entry : e)
      if (withSignature || entry.first != "signature") out += entry.first + "\n" + to_string(entry.second.size()) + "\n" + entry.second;
    return out;
  }

  static StringMap readPackage(const string &file) {
    istringstream in(readFile(file));
    runtime_error notPackage(file + " is not a package");
    StringMap e;
    for (string name, size; getline(in, name);) {
      if (!getline(in, size) || size.empty() || size.size() > 18 || size.find_first_not_of("0123456789") != string::npos || stoull(size) > (size_t)in.rdbuf()->in_avail())
        throw notPackage;
      e[name].resize(stoull(size));
      in.read(&e[name][0], e[name].size());
    }
    if (!e.count("manifest")) throw notPackage;
    return e;
  }

  static StringMap build(const string &templateFile, const string &folder, const string &variables, bool isProtected) {
    StringMap e{{"manifest", readFile(templateFile)}};
    istringstream pairs(variables);
    for (string pair; getline(pairs, pair, ';');) {
      size_t eq = pair.find('=');
      if (eq == string::npos) continue;
      string token = "${" + pair.substr(0, eq) + "}", value = pair.substr(eq + 1);
      for (size_t at = e["manifest"].find(token); at != string::npos; at = e["manifest"].find(token, at + value.size()))
        e["manifest"].replace(at, token.size(), value);
    }
    for (auto &f : filesystem::recursive_directory_iterator(folder))
      if (f.is_regular_file()) e["file:" + filesystem::relative(f.path(), folder).generic_string()] = readFile(f.path().string());
    if (isProtected) e["publicKey"];
    return e;
  }

  static StringMap open(const string &packageFile, const string &vendorKeyFile) {
    StringMap e = readPackage(packageFile);
    if (e.count("publicKey")) checkSigner(e, loadKey(vendorKeyFile));
    return e;
  }

  static void save(const string &packageFile, StringMap e, const string &vendorKeyFile) {
    if (e.count("publicKey")) {
      Key key = loadKey(vendorKeyFile);
      e["publicKey"] = pem(key, false);
      if (!signature(e, key)) throw runtime_error("cannot sign with " + vendorKeyFile);
    }
    writeFile(packageFile, serialize(e, true));
  }

  // Signs the entries with the private key, or, given none, checks their signature.
  static bool signature(StringMap &e, Key key) {
    bool signing = key != nullptr;
    if (!signing && !e.count("signature")) return false;
    if (!signing) key = readKey(e["publicKey"], false);
    string data = serialize(e, false), &signature = e["signature"];
    if (signing) signature.resize(EVP_PKEY_get_size(key.get()));
    size_t size = signature.size();
    auto bytes = [](const string &text) { return (const unsigned char *)text.data(); };
    EVP_MD_CTX *ctx = EVP_MD_CTX_new();
    bool ok = signing ? EVP_DigestSignInit(ctx, nullptr, nullptr, nullptr, key.get()) == 1 &&
                            EVP_DigestSign(ctx, (unsigned char *)&signature[0], &size, bytes(data), data.size()) == 1
                      : EVP_DigestVerifyInit(ctx, nullptr, nullptr, nullptr, key.get()) == 1 &&
                            EVP_DigestVerify(ctx, bytes(signature), size, bytes(data), data.size()) == 1;
    EVP_MD_CTX_free(ctx);
    signature.resize(size);
    return ok;
  }
#endif
};
}
