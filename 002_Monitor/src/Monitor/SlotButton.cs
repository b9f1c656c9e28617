/*
 * A user control that shows one extension as a colored card with its name, its plugin's name and
 * version, its open slots, and a link that releases the extension or, for the extension named
 * "Runtime", shuts the runtime down. Each card built from an extension takes the next color pair
 * from two static palettes through a shared static counter. A reference count starting at 1 goes
 * up with AddRef and down with Release, and each change refreshes the slot label. The background
 * is a vertical gradient whose stops are derived from BackColor once the constructor has set it.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Plux;

namespace Monitor
{
    public class SlotButton : UserControl
    {
        private ExtensionInfo extension;

        /// <summary>
        /// Builds only the designed layout: extension stays unset and neither SetOpenedSlots nor
        /// InitBackground runs, so this instance is good for its size and layout only.
        /// </summary>
        public SlotButton()
        {
            InitializeComponent();
            // These styles make the control paint itself into a back buffer and repaint on resize,
            // so the gradient is redrawn over the whole area when the size changes.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        static SlotButton()
        {
            // Entry i of colors is a card background and entry i of forecolors its matching link
            // color; both arrays hold six entries, so the pairs repeat every six cards.
            colors = new[]
                     {
                         Color.Orange,
                         Color.LightSteelBlue,
                         Color.YellowGreen,
                         Color.Yellow,
                         Color.Red,
                         Color.Silver,
                     };
            forecolors = new[]
                     {
                         Color.DarkRed,
                         Color.SteelBlue,
                         Color.GreenYellow,
                         Color.SandyBrown,
                         Color.DarkRed,
                         Color.DarkSlateGray
                     };
            // cnt is shared by all instances and moves forward once for each card built from an
            // extension.
            cnt = 0;
        }

        public SlotButton(ExtensionInfo extension)
        {
            this.extension = extension;
            InitializeComponent();
            ExtensionTypeInfo type = extension.ExtensionTypeInfo;
            txtExtensionName.Text = extension.Name;
            txtExtensionName.BackColor = Color.Transparent;
            txtPluginName.Text = String.Format("{0}, Version {1}", type.PluginInfo.Name,
                                               type.PluginInfo.Version);
            txtPluginName.BackColor = Color.Transparent;
            // Needs extension assigned first, because it reads extension.SlotInfos.
            SetOpenedSlots();
            // Only the card for the extension named "Runtime" swaps the Release link for the
            // Shutdown link.
            if(extension.Name != "Runtime")
            {
                releaseLink.LinkColor = forecolors[cnt%forecolors.Length];
                releaseLink.BackColor = Color.Transparent;
            }else
            {
                shutDownLink.LinkColor = forecolors[cnt % forecolors.Length];
                shutDownLink.BackColor = Color.Transparent;
                releaseLink.Visible = false;
                shutDownLink.Visible = true;
            }
            // The slot label takes the pair the other way round, with the dark color behind light
            // text; for example cnt = 7 gives 7 % 6 = 1, so the card is LightSteelBlue and its
            // link and slot label background are SteelBlue.
            txtSlots.BackColor = forecolors[cnt%forecolors.Length];
            txtSlots.ForeColor = colors[cnt%colors.Length];
            // The post-increment means every lookup in this constructor uses the same index and
            // the next card gets the next pair.
            BackColor = colors[cnt++ % colors.Length];
            // Must come after BackColor is set, since GetColor derives every gradient stop from
            // BackColor.
            InitBackground();
        }

        private void releaseLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            extension.Release();
        }

        private void shutdownLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Runtime.Shutdown();
        }

        /// <summary>
        /// Starts at 1 to count the creation that built the card.
        /// </summary>
        private int _refCount = 1;
        public void AddRef()
        {
            _refCount++;
            SetOpenedSlots();
        }

        public bool Release()
        {
            // Returns true when the count reaches zero, without refreshing the label, so the owner
            // can remove the card.
            if ((--_refCount) == 0) return true;
            SetOpenedSlots();
            return false;
        }

        /// <summary>
        /// Joins the names of open slots with commas, such as "A,B", and hides the label when no
        /// slot is open.
        /// </summary>
        private void SetOpenedSlots()
        {
            StringBuilder slots = new StringBuilder();
            foreach(SlotInfo slotInfo in extension.SlotInfos)
                if(slotInfo.IsOpen)
                {
                    if (slots.Length > 0) slots.Append(',');
                    slots.Append(slotInfo.Name);
                }
            txtSlots.Text = slots.ToString();
            txtSlots.Visible = slots.Length > 0;
        }

        private System.Drawing.Drawing2D.ColorBlend _blend;
        private static Color[] colors;
        private static Color[] forecolors;
        private static int cnt ;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Converts HSL with all three inputs in 0..1, using hue + 1/3 for red, hue for green and
        /// hue - 1/3 for blue, each wrapped back into 0..1. For example hue 0, saturation 1,
        /// luminance 0.5 gives q = 1 and p = 0, so red = 1, green = 0 and blue = 0, which is (255,
        /// 0, 0).
        /// </summary>
        public static Color HSL2RGB(double hue, double saturation, double luminance)
        {
            double red;
            double green;
            double blue;
            // Zero saturation or zero luminance gives a gray whose three channels equal the
            // luminance.
            if (luminance == 0 || saturation == 0)
                blue = green = red = luminance;
            else
            {
                double q = luminance <= 0.5 ? luminance*(1 + saturation) : luminance + saturation - luminance*saturation;
                double p = 2*luminance - q;
                double[] hues = new[] {hue + 1.0 / 3, hue, hue - 1.0 / 3};
                double[] rgb = new double[3];
                for (int i = 0; i < 3; i++)
                {
                    if (hues[i] < 0)
                    {
                        hues[i]++;
                    }
                    if (hues[i] > 1)
                    {
                        hues[i]--;
                    }
                    if ((6*hues[i]) < 1)
                    {
                        rgb[i] = p + ((q - p)*hues[i])*6;
                    }
                    else if ((2*hues[i]) < 1)
                    {
                        rgb[i] = q;
                    }
                    else if ((3*hues[i]) < 2)
                    {
                        rgb[i] = p + ((q - p)*(2.0 / 3 - hues[i]))*6;
                    }
                    else
                    {
                        rgb[i] = p;
                    }
                }
                red = rgb[0];
                green = rgb[1];
                blue = rgb[2];
            }
            // Channels can pass 1 because GetColor may pass a luminance above 1, so they are
            // capped before scaling to 0..255.
            if (red > 1)
                red = 1;
            if (green > 1)
                green = 1;
            if (blue > 1)
                blue = 1;
            return Color.FromArgb((int) (255*red), (int) (255*green), (int) (255*blue));
        }

        private Color GetColor(double luminance)
        {
            // Hue goes from degrees to 0..1, saturation is divided by 1.5 and brightness raised by
            // 2.5%, then each channel is scaled by the factor and capped at 255; for example a
            // factor of 1.225 on a channel of 220 gives 269.5, which becomes 255.
            Color color = HSL2RGB(BackColor.GetHue() / 360, BackColor.GetSaturation() / 1.5, BackColor.GetBrightness() * 1.025);
            double red = color.R * luminance;
            double green = color.G * luminance;
            double blue = color.B * luminance;
            if (red > 255)
            {
                red = 255;
            }
            if (green > 255)
            {
                green = 255;
            }
            if (blue > 255)
            {
                blue = 255;
            }
            return Color.FromArgb((int)red, (int)green, (int)blue);
        }

        private void InitBackground()
        {
            _blend = new System.Drawing.Drawing2D.ColorBlend();
            // Two stops share position 0.2, which makes a hard edge at a fifth of the height
            // between the lighter top band and the rest. The gradient then brightens toward the
            // bottom.
            _blend.Colors = new[]
                                {GetColor(1.075), GetColor(1), GetColor(0.925), GetColor(1.225)};
            _blend.Positions = new[] {0, 0.2f, 0.2f, 1};
        } 

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Create a LinearGradientBrush using the source and destination colors.
            using (System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(DisplayRectangle,
                      Color.Transparent, Color.Transparent,
                      System.Drawing.Drawing2D.LinearGradientMode.Vertical))
            {
                // The two Transparent endpoint colors are replaced by this blend.
                brush.InterpolationColors = _blend;

                // Draw a rectangle that fills the entire client area.
                e.Graphics.FillRectangle(brush, e.ClipRectangle);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtExtensionName = new System.Windows.Forms.Label();
            this.txtPluginName = new System.Windows.Forms.Label();
            this.releaseLink = new System.Windows.Forms.LinkLabel();
            this.txtSlots = new System.Windows.Forms.Label();
            this.shutDownLink = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();

            this.txtExtensionName.AutoSize = true;
            this.txtExtensionName.Font = new Font("Tahoma", 10.2F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.txtExtensionName.Location = new System.Drawing.Point(2, 7);
            this.txtExtensionName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.txtExtensionName.Name = "txtExtensionName";
            this.txtExtensionName.Size = new System.Drawing.Size(120, 17);
            this.txtExtensionName.TabIndex = 2;
            this.txtExtensionName.Text = "Extension.Name";
            // 
            // txtPluginName
            // 
            this.txtPluginName.AutoSize = true;
            this.txtPluginName.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.txtPluginName.Location = new System.Drawing.Point(3, 24);
            this.txtPluginName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.txtPluginName.Name = "txtPluginName";
            this.txtPluginName.Size = new System.Drawing.Size(74, 14);
            this.txtPluginName.TabIndex = 3;
            this.txtPluginName.Text = "Plugin.Name";
            // 
            // releaseLink
            // 
            this.releaseLink.ActiveLinkColor = System.Drawing.Color.Black;
            this.releaseLink.AutoSize = true;
            this.releaseLink.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.releaseLink.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.releaseLink.Location = new System.Drawing.Point(175, 25);
            this.releaseLink.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.releaseLink.Name = "releaseLink";
            this.releaseLink.Size = new System.Drawing.Size(48, 14);
            this.releaseLink.TabIndex = 4;
            this.releaseLink.TabStop = true;
            this.releaseLink.Text = "Release";
            this.releaseLink.VisitedLinkColor = System.Drawing.Color.Black;
            this.releaseLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.releaseLink_LinkClicked);

            this.txtSlots.AutoEllipsis = true;
            this.txtSlots.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.txtSlots.Font = new Font("Tahoma", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.txtSlots.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.txtSlots.Location = new System.Drawing.Point(133, 6);
            this.txtSlots.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.txtSlots.Name = "txtSlots";
            this.txtSlots.Size = new System.Drawing.Size(92, 14);
            this.txtSlots.TabIndex = 5;
            this.txtSlots.Text = "Slot";
            this.txtSlots.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // shutdownLink
            // 
            this.shutDownLink.ActiveLinkColor = System.Drawing.Color.Black;
            this.shutDownLink.AutoSize = true;
            this.shutDownLink.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.shutDownLink.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.shutDownLink.Location = new System.Drawing.Point(159, 25);
            this.shutDownLink.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.shutDownLink.Name = "shutDownLink";
            this.shutDownLink.Size = new System.Drawing.Size(64, 14);
            this.shutDownLink.TabIndex = 6;
            this.shutDownLink.TabStop = true;
            this.shutDownLink.Text = "Shutdown";
            this.shutDownLink.Visible = false;
            this.shutDownLink.VisitedLinkColor = System.Drawing.Color.Black;
            this.shutDownLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.shutdownLink_LinkClicked);
            // 
            // SlotButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtSlots);
            this.Controls.Add(this.releaseLink);
            this.Controls.Add(this.shutDownLink);
            this.Controls.Add(this.txtPluginName);
            this.Controls.Add(this.txtExtensionName);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "SlotButton";
            this.Size = new System.Drawing.Size(225, 49);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label txtExtensionName;
        private System.Windows.Forms.Label txtPluginName;
        private System.Windows.Forms.LinkLabel releaseLink;
        private System.Windows.Forms.Label txtSlots;
        private System.Windows.Forms.LinkLabel shutDownLink;
    }
}
