// Namespaces that the forms import. The Chrome handlers are declared in the namespace
// ChromeHandlers, which every file sees through the global using.
global using ChromeHandlers;

namespace ForBrowser.Enum { }
namespace ForBrowser.ChromeHandlers { }
namespace ForBrowser.Properties { }
