/// <summary>
/// Requires each implementing weapon to provide a parameterless, void PlayAnimation method.
/// </summary>
public interface IWeapon {
    void PlayAnimation();
}
