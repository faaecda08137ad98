/*
 * Declares package_api as an empty public class with no members.
 */
namespace PackageAPI {
public class package_api {
}

}
