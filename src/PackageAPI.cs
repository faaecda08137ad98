/*
 * Wraps a native package object behind a managed class. Each public method passes the stored
 * native pointer and its arguments to the matching static call on package_apiPINVOKE. It then
 * rethrows any exception the native side left pending in SWIGPendingException before returning.
 * When swigCMemOwn is true, Dispose or the finalizer frees the native object through
 * delete_PackageAPI. Native container results come back as StringMap, StringMapVector or
 * StringVector wrappers that own their memory.
 */
namespace PackageAPI {

using System;
using System.Runtime.InteropServices;

public class PackageAPI : IDisposable {
  /// <summary>
  /// Pairs the native pointer with this wrapper, so the GC keeps the wrapper alive while a native
  /// call runs. It is reset to IntPtr.Zero once disposed.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object. It is cleared before deletion, and also
  /// when swigRelease hands ownership to a caller.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Wraps an existing native pointer. Pass false for cMemoryOwn when something else frees the
  /// object, so Dispose leaves it alone.
  /// </summary>
  internal PackageAPI(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(PackageAPI obj) {
    // A null wrapper becomes a zero handle instead of throwing, so null can be passed through to
    // native calls.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Hands the native object to the caller without deleting it.
  /// </summary>
  internal static HandleRef swigRelease(PackageAPI obj) {
    if (obj != null) {
      if (!obj.swigCMemOwn)
        throw new ApplicationException("Cannot release ownership as memory is not owned");
      HandleRef ptr = obj.swigCPtr;
      // Clearing the flag first makes Dispose skip the native delete. Dispose still zeroes this
      // wrapper's handle, while the returned copy keeps pointing at the live object.
      obj.swigCMemOwn = false;
      obj.Dispose();
      return ptr;
    } else {
      // Releasing null yields a zero handle rather than an exception.
      return new HandleRef(null, IntPtr.Zero);
    }
  }

  ~PackageAPI() {
    // The finalizer passes false, but Dispose(bool) frees the native object the same way in both
    // paths.
    Dispose(false);
  }

  public void Dispose() {
    Dispose(true);
    // After an explicit Dispose the handle is zero, so the finalizer would have nothing left to
    // do.
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing) {
    // The lock serialises the ownership check and the delete across concurrent Dispose calls.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the native delete, so a repeated Dispose cannot delete
          // twice.
          swigCMemOwn = false;
          package_apiPINVOKE.delete_PackageAPI(swigCPtr);
        }
        // A zero handle makes any later Dispose a no-op.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
    }
  }

  /// <summary>
  /// Creates a new native object that this wrapper owns.
  /// </summary>
  public PackageAPI() : this(package_apiPINVOKE.new_PackageAPI(), true) {
    // Native errors are queued rather than thrown across the boundary. Every call checks the queue
    // after the native call and rethrows the pending exception.
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
  }

  public string getVersion() {
    string ret = package_apiPINVOKE.PackageAPI_getVersion(swigCPtr);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public string getSdkVersion() {
    string ret = package_apiPINVOKE.PackageAPI_getSdkVersion(swigCPtr);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool validate(string packageFile, string validationLevel, string vendorKeyFile, string authKeyFile) {
    // A pending native exception takes precedence over the returned flag.
    bool ret = package_apiPINVOKE.PackageAPI_validate(swigCPtr, packageFile, validationLevel, vendorKeyFile, authKeyFile);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public StringMap getPackageInfo(string packageFile) {
    // The map is wrapped as owned before the exception check. If an error is rethrown, the map is
    // left to its finalizer.
    StringMap ret = new StringMap(package_apiPINVOKE.PackageAPI_getPackageInfo(swigCPtr, packageFile), true);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public StringMapVector listPackages(string folder) {
    // The vector owns its native memory, so disposing it frees the whole listing.
    StringMapVector ret = new StringMapVector(package_apiPINVOKE.PackageAPI_listPackages(swigCPtr, folder), true);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool generateVendorKey(string vendorKeyFile) {
    bool ret = package_apiPINVOKE.PackageAPI_generateVendorKey(swigCPtr, vendorKeyFile);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool isValidVendorKey(string vendorKeyFile) {
    bool ret = package_apiPINVOKE.PackageAPI_isValidVendorKey(swigCPtr, vendorKeyFile);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public string exportPublicKey(string vendorKeyFile) {
    string ret = package_apiPINVOKE.PackageAPI_exportPublicKey(swigCPtr, vendorKeyFile);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public string exportPublicKeyHash(string vendorKeyFile) {
    string ret = package_apiPINVOKE.PackageAPI_exportPublicKeyHash(swigCPtr, vendorKeyFile);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool createUnprotectedPackage(string packageFile, string packageTemplateFile, string archiveFolder, string packageVariables) {
    bool ret = package_apiPINVOKE.PackageAPI_createUnprotectedPackage(swigCPtr, packageFile, packageTemplateFile, archiveFolder, packageVariables);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool createProtectedPackage(string packageFile, string packageTemplateFile, string archiveFolder, string vendorPrivateKeyFile, string packageVariables) {
    // Takes the same arguments as createUnprotectedPackage, with vendorPrivateKeyFile inserted
    // before packageVariables.
    bool ret = package_apiPINVOKE.PackageAPI_createProtectedPackage(swigCPtr, packageFile, packageTemplateFile, archiveFolder, vendorPrivateKeyFile, packageVariables);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool addComponent(string packageFile, string compFile, string vendorPrivateKeyFile) {
    bool ret = package_apiPINVOKE.PackageAPI_addComponent(swigCPtr, packageFile, compFile, vendorPrivateKeyFile);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool removeComponent(string packageFile, string compCanonicalName, string vendorKeyFile) {
    bool ret = package_apiPINVOKE.PackageAPI_removeComponent(swigCPtr, packageFile, compCanonicalName, vendorKeyFile);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public string getJson(string packageFile, string compCanonicalName, string vendorKeyFile) {
    string ret = package_apiPINVOKE.PackageAPI_getJson(swigCPtr, packageFile, compCanonicalName, vendorKeyFile);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool changeVendorKey(string packageFile, string vendorKeyFile, string newVendorKeyFile) {
    bool ret = package_apiPINVOKE.PackageAPI_changeVendorKey(swigCPtr, packageFile, vendorKeyFile, newVendorKeyFile);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public string getLastError() {
    string ret = package_apiPINVOKE.PackageAPI_getLastError(swigCPtr);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public StringVector getWarnings() {
    // The returned vector is owned, so callers should dispose it to free its native memory
    // promptly.
    StringVector ret = new StringVector(package_apiPINVOKE.PackageAPI_getWarnings(swigCPtr), true);
    if (package_apiPINVOKE.SWIGPendingException.Pending) throw package_apiPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
