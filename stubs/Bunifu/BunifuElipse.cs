// Stand-in for BunifuElipse of the Bunifu UI library, which no registry here serves:
// only the members the program calls. It rounds the corners of TargetControl by ElipseRadius.
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;

namespace Bunifu.Framework.UI
{
    public class BunifuElipse : Component
    {
        private Control targetControl;

        public BunifuElipse(IContainer container)
        {
            container.Add(this);
        }
        public int ElipseRadius { get; set; }
        public Control TargetControl
        {
            get { return targetControl; }
            set
            {
                targetControl = value;
                targetControl.SizeChanged += TargetControl_SizeChanged;
                RoundCorners();
            }
        }
        private void TargetControl_SizeChanged(object sender, System.EventArgs e)
        {
            RoundCorners();
        }
        private void RoundCorners()
        {
            int diameter = ElipseRadius * 2;
            int width = targetControl.Width;
            int height = targetControl.Height;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(0, 0, diameter, diameter, 180, 90);
            path.AddArc(width - diameter, 0, diameter, diameter, 270, 90);
            path.AddArc(width - diameter, height - diameter, diameter, diameter, 0, 90);
            path.AddArc(0, height - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            targetControl.Region = new Region(path);
        }
    }
}
