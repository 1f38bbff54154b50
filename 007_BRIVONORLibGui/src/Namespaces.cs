// Namespaces that the library names in its using directives and takes nothing from. An empty
// namespace is not carried in an assembly's metadata, so the BRIVONOR.Lib.Win32 ones stand here.
namespace BRIVONOR.Lib.Gui.Helpers
{
}

namespace BRIVONOR.Lib.Gui.BRIVONORInternals
{
}

namespace BRIVONOR.Lib.Win32.Controls
{
}

namespace BRIVONOR.Lib.Win32.Graphics
{
}
