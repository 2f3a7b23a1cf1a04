namespace GALDEVIO.UI
{
    // A user of the camera blur; BlurTokenController tells the token owner to refresh its blur value.
    public interface IBlurTokenUser
    {
        void OnUpdateUserBlurValue();
    }
}
