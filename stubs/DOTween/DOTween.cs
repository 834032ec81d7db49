// Stand-in for DOTween (DG.Tweening): src only imports the namespace; nothing is called.
namespace DG.Tweening
{
    public static class DOTween
    {
    }
}
