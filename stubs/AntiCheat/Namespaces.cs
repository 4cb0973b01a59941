// Stand-in for Anti-Cheat Toolkit: namespaces src imports but takes nothing from.
namespace CodeStage.AntiCheat
{
}

namespace CodeStage.AntiCheat.Storage
{
}
