namespace Common.XamarinForms.Platform
{
    /// <summary>
    /// Which camera a camera view uses.
    /// </summary>
    public enum MyCameraForPhotoOptions
    {
        Front,
        Rear
    }
}
