using System.Drawing;

namespace Shell
{
    // The program's icons and pictures are not in the tree: each member gives a blank placeholder
    // of the size its caller shows.
    public static class AppIcon
    {
        private static readonly Icon blankIcon = Icon.FromHandle(new Bitmap(32, 32).GetHicon());

        public static Icon GetIcon() => blankIcon;

        public static Icon H() => blankIcon;

        public static Image GetLoadingImage() => new Bitmap(24, 24);
    }

    public static class ImageResources
    {
        public static Icon LoadIcon13() => AppIcon.GetIcon();

        public static Image NotFoundImage() => new Bitmap(24, 24);
    }

    public static class IconImages
    {
        public static Image DefaultIcon() => new Bitmap(16, 16);

        public static Image AlternateIcon() => new Bitmap(16, 16);
    }
}
