// Stand-in for HOTween, Google Mobile Ads and Unity Ads: namespaces src imports but takes nothing from.
namespace Holoville.HOTween
{
}

namespace Holoville.HOTween.Core
{
}

namespace GoogleMobileAds.Api
{
}

namespace UnityEngine.Advertisements
{
}
