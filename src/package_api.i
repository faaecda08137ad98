%module package_api

%{
#include "PackageAPI.h"
%}

%include "std_string.i"
%include "std_map.i"
%include "std_vector.i"

%exception {
  try {
    $action
  } catch (const std::exception &e) {
    SWIG_CSharpSetPendingException(SWIG_CSharpApplicationException, e.what());
    return $null;
  }
}

%template(StringMap) std::map<std::string, std::string>;
%template(StringMapVector) std::vector<std::map<std::string, std::string> >;
%template(StringVector) std::vector<std::string>;

%include "PackageAPI.h"
