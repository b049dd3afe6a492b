namespace Assets.Scripts.Vendor.NGUI.Scripts.Tweening
{
  /// <summary>
  /// A widget component whose values an Animation drives; AnimatedUIWidget calls Animate each
  /// frame the animation plays, for widgets that are Available.
  /// </summary>
  public interface IAnimatableWidget
  {
    bool Available { get; }

    void Animate();
  }
}
