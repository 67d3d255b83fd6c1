/*
 * Window showing an image, loaded from a file path as a pixbuf animation, plus a label that
 * ShowText fills and makes visible.
 */
using Gdk;
using Gtk;
using Widget = Gtk.Widget;

namespace Solnerel.Rx
{
  public class SplashScreen : BaseWindow
  {
#pragma warning disable CS0649, CS0169
    [Builder.Object] Alignment SplashScreen_Alignment;
    [Builder.Object] Box SplashScreen_VBox;
    [Builder.Object] Image SplashScreen_Image;
    [Builder.Object] Label SplashScreen_Label;
#pragma warning restore CS0649, CS0169

    /// <summary>
    /// Attaches no audit handlers.
    /// </summary>
    protected override void AttachHandlersForAudit()
    {
    }

    public SplashScreen(string pathToImage, InitDataSet initDataSet)
      : base(initDataSet)
    {
      SplashScreen_Image.PixbufAnimation = new PixbufAnimation(pathToImage);
    }

    public void ShowText(string text)
    {
      SplashScreen_Label.Text = text;
      SplashScreen_Label.Show();
    }
  }
}
