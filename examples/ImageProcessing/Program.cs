// One short example of the image processing library (003): a window with the library's image view,
// its toolbar and a plot view. It loads the image file given (default: sample.png beside the exe),
// shows it and processed copies (mirrored, derived, half size), and plots its column means.
using System;
using System.IO;
using System.Windows.Forms;
using BRIVONOR.ImageProcessing;
using BRIVONOR.ImageProcessing.Controls;
using BRIVONOR.ImageProcessing.Ipp;

class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string file = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.png");

        BrivonorImage image = new BrivonorImage();
        image.LoadFromFile(Path.GetFullPath(file));

        BrivonorImage mirrored = new BrivonorImage();
        Img.Mirror(image, mirrored, IppiAxis.Vertical);
        mirrored.Title = "Mirrored";
        // The view colours the sign of a one-plane float image, so the derivative is taken of the
        // grey values.
        BrivonorImage grey = new BrivonorImage();
        Img.ConvertToMonochrome(image, grey);
        BrivonorImage derived = new BrivonorImage();
        Img.ConvertToFloat(grey, derived);
        Img.DeriveHorizontal(derived, derived, 2);
        derived.Title = "Horizontal derivative";
        derived.ViewAttributes.SignToColor = true;
        BrivonorImage half = new BrivonorImage();
        Img.Resize(image, half, 0, 0, image.SizeX / 2, image.SizeY / 2, 0.5f, IppiInterpolationType.NearestNeighbor);
        half.Title = "Half size";

        BrivonorVector[] means = new BrivonorVector[image.NumPlanes];
        Img.MeanVertical(image, means);

        Form form = new Form { Text = "Image processing example", Width = 800, Height = 600 };
        ImageView view = new ImageView { Dock = DockStyle.Fill };
        PlotView plot = new PlotView { Dock = DockStyle.Bottom, Height = 180 };
        ImageViewToolbar toolbar = new ImageViewToolbar { Dock = DockStyle.Top };
        toolbar.ImgView = view;
        plot.VectorListChanged += toolbar.PlotView_VectorListChanged;
        form.Controls.Add(view);
        form.Controls.Add(plot);
        form.Controls.Add(toolbar);

        view.AddImage(image);
        view.AddImage(mirrored);
        view.AddImage(derived);
        view.AddImage(half);
        view.ShowImage(0);
        foreach (BrivonorVector mean in means)
            plot.AddVector(mean);
        plot.FitMinMaxValue();

        Application.Run(form);
    }
}
