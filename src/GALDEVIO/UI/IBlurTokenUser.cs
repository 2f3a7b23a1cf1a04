namespace GALDEVIO.UI
{
    /// <summary>
    /// A user of the camera blur; BlurTokenController tells the token owner to refresh its blur value.
    /// </summary>
    public interface IBlurTokenUser
    {
        void OnUpdateUserBlurValue();
    }
}
