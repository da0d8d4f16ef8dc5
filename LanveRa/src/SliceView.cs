/*
 * Renders an input image into a new bitmap with white margins, an optional centered title, and
 * tick-marked axis labels on all four sides. Callers set In_bm, X_len, Y_len, the label lists and
 * Title, then call GetBitmapSlice. GetBitmapSlice first calls CountSize, which measures the
 * longest labels and stores the margins and total size in shared fields. The image is then drawn
 * at (PoleHor, PoleVer1), scaled to X_len by Y_len. Labels are thinned so that drawn ones are at
 * least twice the largest label size apart.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LanveRa
{
	/// <summary>
	/// Summary description for SliceView.
	/// </summary>
	public class SliceView : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Its graphics are used only to measure label text in CountSize.
		/// </summary>
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Axis label texts; each entry is cast to string, so any other element type throws.
		/// </summary>
		public ArrayList Xlabel=new ArrayList();
		public ArrayList Ylabel=new ArrayList();
		public string Title="";
		private int Xsize=0,Ysize=0;
		/// <summary>
		/// Pixel size the input bitmap is scaled to inside the frame.
		/// </summary>
		public int X_len=0,Y_len=0;
		public int PoleVer1=0,PoleVer2=0,PoleHor=0;
		private System.Drawing.Font FontPole = new System.Drawing.Font("Arial",10,FontStyle.Regular);
		private System.Drawing.Font FontTitle = new System.Drawing.Font("Arial",14,FontStyle.Bold);
		private int Max_Label_Width=0,Max_Label_Height=0;
		public int TikLen=5;
		public Bitmap In_bm;
		private Bitmap Draw_bm;

		public SliceView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(128, 86);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(100, 50);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// SliceView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pictureBox1);
			this.Name = "SliceView";
			this.Size = new System.Drawing.Size(306, 266);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Picks the longest label of each list by character count, not by measured width, pads it
		/// with two spaces, and measures it in FontPole. After showing any exception in a message
		/// box, it returns false, for example when a list holds a non-string.
		/// </summary>
		private bool CountSize()
		{
			
			try
			{
				int MaxLength=0;
				string Fi="";
				for(int i=0;i<Ylabel.Count;i++)
				{
					string o=(string)Ylabel[i];
					o+="  ";
					if(o.Length>MaxLength) { Fi=o; MaxLength=o.Length; }
				}

				Graphics g=pictureBox1.CreateGraphics();
				// Each side margin holds the padded Y label twice plus two ticks: a 60-pixel label
				// with TikLen 5 gives PoleHor 130.
				PoleHor=2*g.MeasureString(Fi,FontPole).ToSize().Width+2*TikLen;
				Max_Label_Height=g.MeasureString(Fi,FontPole).ToSize().Height;
				
				MaxLength=0;
				Fi="";
				for(int i=0;i<Xlabel.Count;i++)
				{
					string o=(string)Xlabel[i];
					o+="  ";
					if(o.Length>MaxLength) { Fi=o; MaxLength=o.Length; }
				}
				// This is the bottom margin: room for two X label heights plus two tick lengths.
				PoleVer2=2*g.MeasureString(Fi,FontPole).ToSize().Height+2*TikLen;
				Max_Label_Width=g.MeasureString(Fi,FontPole).ToSize().Width;
				PoleVer1=PoleVer2+2*TikLen;
				if(Title.Length>0)
				{
					// The title space is 1.5 times the height of the longest X label measured in
					// the title font.
					int TitleHeight=(int)(1.5*g.MeasureString(Fi,FontTitle).ToSize().Height);
					PoleVer1=PoleVer2+TitleHeight+2*TikLen;
				}
				g.Dispose();

				Xsize=X_len+2*PoleHor;
				// The height counts the bottom margin twice and the top margin once: Y_len 400,
				// PoleVer2 50 and PoleVer1 60 give 560.
				Ysize=Y_len+2*PoleVer2+PoleVer1;
								
										
				return(true);
			}
			catch(System.Exception e)
			{
				MessageBox.Show("SliceView:CountSize::"+e.ToString());
				return(false);
			}
		}

		public Bitmap GetBitmapSlice()
		{
			

			SolidBrush MyBr=new SolidBrush(Color.Black);
			Pen pen=new Pen(MyBr);

			// Margins are recomputed on each call because labels, title and sizes are public and
			// may change between calls. Null means measuring failed.
			if(!CountSize()) return(null);
			

			// Each call allocates a fresh bitmap and returns it, and Draw_bm keeps only the latest
			// one.
			Draw_bm=new Bitmap(Xsize,Ysize);
			
			Graphics g=Graphics.FromImage(Draw_bm);
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

			#region  инициализация рисунка и header
			g.Clear(Color.White);
			g.DrawImage(In_bm, new Rectangle(PoleHor,PoleVer1,X_len,Y_len), 0, 0,In_bm.Width,In_bm.Height, GraphicsUnit.Pixel);
			if(Title.Length>0)
			{
				int TitleWidth=(int)g.MeasureString(Title,FontTitle).Width;
				int wrtY=5;
				int wrtX=(Draw_bm.Width-TitleWidth)/2;
				g.DrawString(Title, FontTitle, MyBr, wrtX, wrtY);	
			}
			#endregion

			int Max_Y_Label_Height=2*Max_Label_Height;

			// Y_len 400 with 10 labels spaces them 40 apart. With a 15-pixel label height the
			// threshold is 30, so the labels at 40, 80 and onward are drawn.
			float dY=(float)Y_len/(float)Ylabel.Count;
			int LastLabelPos=0;
			for(int n=0;n<Ylabel.Count;n++)
			{
				int pos=(int)(n*dY);
				// A label is skipped unless it lies at least two label heights below the last
				// drawn one. Because LastLabelPos starts at 0, the label at position 0 is always
				// skipped.
				if(pos-LastLabelPos<Max_Y_Label_Height) continue;

				string Label=(string)Ylabel[n];				

				int x1=PoleHor-TikLen;
				int x2=PoleHor;
				int y=pos+PoleVer1;
				g.DrawLine(pen,x1,y,x2,y);

				int y1=y-Max_Label_Height/2;
				// The left copy is right-aligned and ends two ticks left of the image; the right
				// copy starts two ticks right of it.
				x2=PoleHor-2*TikLen-(int)( g.MeasureString(Label,FontPole).Width);
				g.DrawString(Label, FontPole, MyBr, x2, y1);

				x1=PoleHor+X_len;
				x2=x1+TikLen;
				g.DrawLine(pen,x1,y,x2,y);
				x2=PoleHor+2*TikLen+X_len;
				g.DrawString(Label, FontPole, MyBr, x2, y1);

				LastLabelPos=pos;
			}

			int Max_X_Label_Width=2*Max_Label_Width;

			float dX=(float)X_len/(float)Xlabel.Count;
			LastLabelPos=0;
			for(int n=0;n<Xlabel.Count;n++)
			{
				int pos=(int)(n*dX);
				// With X_len 300, 30 labels and a 40-pixel widest label, positions are 10 apart,
				// and only 80, 160 and 240 meet the 80-pixel spacing.
				if(pos-LastLabelPos<Max_X_Label_Width) continue;

				string Label=(string)Xlabel[n];				

				int y1=PoleVer1-TikLen;
				int y2=PoleVer1;
				int x=pos+PoleHor;
				g.DrawLine(pen,x,y1,x,y2);

				// Centering uses the widest label's width, so shorter labels sit left of their
				// tick.
				int x1=x-Max_Label_Width/2;
				// The upper copy ends two ticks above the image, and the lower copy begins two
				// ticks below it.
				y2=PoleVer1-2*TikLen-(int)( g.MeasureString(Label,FontPole).Height);
				g.DrawString(Label, FontPole, MyBr, x1, y2);

				y1=PoleVer1+Y_len;
				y2=y1+TikLen;
				g.DrawLine(pen,x,y1,x,y2);
				y2=PoleVer1+2*TikLen+Y_len;
				g.DrawString(Label, FontPole, MyBr, x1, y2);

				LastLabelPos=pos;
			}

			g.Dispose();
			pen.Dispose();
			MyBr.Dispose();
			return(Draw_bm);
		}
	}
}
