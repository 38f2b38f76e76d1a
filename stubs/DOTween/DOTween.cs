// Stand-in for the DOTween tween library: the types that the game's scripts and xLua wraps name.
namespace DG.Tweening
{
    public delegate void TweenCallback();
}

namespace DG.Tweening.Core
{
    public class DOTweenSettings
    {
        public enum SettingsLocation
        {
            AssetsDirectory,
            DOTweenDirectory,
            DemigiantDirectory
        }
    }
}

namespace DG.Tweening.Core.Enums
{
    public enum UpdateNotice
    {
        None,
        RewindStep
    }
}
