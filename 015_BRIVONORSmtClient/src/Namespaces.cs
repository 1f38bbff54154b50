// A namespace that the forms name in their using directives and take nothing from: the HSI tags
// they use are BRIVONOR.Smt.Client.HsiTag.
namespace BRIVONOR.Smt.HSI
{
}
