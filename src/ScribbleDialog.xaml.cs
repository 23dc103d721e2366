using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

/// <summary>
///  Dialogas, kuriame pele ekrane nupiešiama kreivė.
/// </summary>
public partial class ScribbleDialog
{
	private double dpiX;                //Ekrano skiriamosios gebos plotis
	private double dpiY;                //Ekrano skiriamosios gebos aukštis

	private double lineEndX;            //Paskutinės linijos galo X
	private double lineEndY;            //Paskutinės linijos galo Y
	private double pendingX;            //Dar nenupieštas poslinkis X
	private double pendingY;            //Dar nenupieštas poslinkis Y

	private bool isFollowing = true;    //Ar thumb seka pelę

	public ScribbleDialog()
	{
		InitializeComponent();

		ShowCross(); //Pradėtos užduoties vykdymo nelaukiame.

		Loaded += Loaded_;

	}

	internal MouseWindowInfo.ScreenPoint FirstPoint { get; private set; }

	internal MouseWindowInfo.ScreenPoint OriginPoint { get; set; }

	internal List<MouseWindowInfo.ScreenPoint> Points { get; } = new List<MouseWindowInfo.ScreenPoint>( 200 );

	internal MouseWindowInfo.ScreenPoint[] GuidePoints { get; set; }

	public List<Line> DrawnLines { get; } = new List<Line>( 200 );

	public List<Line> GuideLines { get; } = new List<Line>( 200 );

	/// <summary>
	/// Loops until isFollowing is cleared, keeping the 8x8 thumb centred on the cursor (offset 4);
	/// the constructor does not await it.
	/// </summary>
	async void ShowCross( )
	{
		while(isFollowing)
		{

			var position = PositionHelper.GetMousePosition( this );
			System.Windows.Controls.Canvas.SetTop( DragThumb, position.Y-4 );
			System.Windows.Controls.Canvas.SetLeft( DragThumb, position.X-4 );

			await Task.Delay( 1 );
		}
	}

	/// <summary>
	///  Tik tada, kai forma užsikrauna, gauname ekrano skiriamąją gebą.
	/// </summary>
	private void Loaded_(Object sender, RoutedEventArgs e)
	{
		// Unsubscribed so the DPI read and guide drawing run only once.
		this.Loaded -= Loaded_;

		var source = PresentationSource.FromVisual( this );

		var matrix = source?.CompositionTarget?.TransformToDevice
		; //Gaunam tikrąją skiriamosios gebos vertę

		// Without a composition target dpiX and dpiY stay zero, and later divisions give infinity
		// or NaN.
		if(matrix != null)
		{
			var value = (Matrix)matrix;

			dpiX = value.M11;
			dpiY = value.M22;
		}

		//Jei turime gairės taškus, nupiešiame gairę.
		if(GuidePoints != null && GuidePoints.Length > 1)
		{

			// Guide points are relative pixel offsets chained from OriginPoint; dividing by the
			// device scale turns pixels into WPF units, e.g. 150 px at scale 1.5 is 100.
			double left = OriginPoint.X / dpiX;
			double top = OriginPoint.Y / dpiY;

			// Each segment starts after adding point i and ends at point i+1's offset, so the last
			// point only ends a segment.
			for(Int32 i = 0; i < GuidePoints.Length - 1; i++)
			{
				left += GuidePoints[i].X / dpiX;
				top += GuidePoints[i].Y / dpiY;

				var line = new Line
				{
					X1 = left,
					Y1 = top,
					X2 = left + GuidePoints[i + 1].X / dpiX,
					Y2 = top + GuidePoints[i + 1].Y / dpiY
				};

				GuideCanvas.Children.Add( line );

				GuideLines.Add( line );

			}

		}

	}

	/// <summary>
	///  Grįžtam iš dialogo klaviatūros paspaudimu.
	/// </summary>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		if(e.Key == Key.Escape)
		{
			isFollowing = false;
			DialogResult = false;
		}
		else if(e.Key == Key.Return)
		{
			// Return only accepts a path of at least three recorded steps.
			if(Points.Count > 2)
			{
				isFollowing = false;
				DialogResult = true;
			}
		}

		base.OnKeyDown( e );
	}

	private Int32          moveLastPos; //Vilkimo įvykių skaičius nuo paskutinės linijos

	/// <summary>
	/// Perkeliame thumb ir kaupiame jo poslinkį.
	/// </summary>
	private void Thumb_DragDelta( Object sender, DragDeltaEventArgs e )
	{
		pendingX+= e.HorizontalChange;
		pendingY+= e.VerticalChange;

		Canvas.SetLeft( DragThumb, Canvas.GetLeft( DragThumb )+e.HorizontalChange );
		Canvas.SetTop( DragThumb, Canvas.GetTop( DragThumb )+e.VerticalChange );

		moveLastPos++;

		// A segment is drawn after ten drag events or once the pending offset reaches 20 units in
		// Manhattan distance.
		if(moveLastPos < 10 && Math.Abs( pendingX )+Math.Abs( pendingY ) < 20)
		{
			return;
		}
		moveLastPos = 0;

		AddLine();
	}

	/// <summary>
	/// Nupiešiame liniją pagal sukauptą poslinkį ir išsaugome jį pikseliais.
	/// </summary>
	private void AddLine()
	{
		// Flooring keeps recorded steps as whole pixels; the fractional remainder stays in pendingX and
		// pendingY for the next segment. With pendingX 3.7 and scale 1.5, 5.55 gives 5 px, 3.333 units drawn,
		// 0.367 carried.
		var pairX = (int)Math.Floor( pendingX*dpiX );
		var pairY = (int)Math.Floor( pendingY*dpiY );

		var doubleX = pairX/dpiX;
		var doubleY = pairY/dpiY;

		var line = new Line
		{
			X1 = lineEndX,
			Y1 = lineEndY,
			X2 = lineEndX+doubleX,
			Y2 = lineEndY+doubleY
		};

		DrawCanvas.Children.Add( line );

		DrawnLines.Add( line );

		lineEndX += doubleX;
		lineEndY+= doubleY;

		pendingX-= doubleX;
		pendingY-= doubleY;

		Points.Add( new MouseWindowInfo.ScreenPoint( pairX, pairY ) );
	}

	/// <summary>
	/// Įvyksta, tik tada kai thumb sukrenta
	/// </summary>
	private void Thumb_DragCompleted( Object sender, DragCompletedEventArgs e )
	{
		// Releasing with a modifier held resumes following so another stroke can be appended
		// instead of closing.
		if(Keyboard.Modifiers != ModifierKeys.None)
		{
			isFollowing = true;
			ShowCross();
			return;
		}

		if(!DialogResult.HasValue)
		{
			// Movement since the last segment is added as the final one.
			if(moveLastPos > 0)
				AddLine();
			DialogResult = true;
		}

	}

	/// <summary>
	/// Pradedam braižyti pirmą liniją.
	/// </summary>
	private void Thumb_DragStarted( Object sender, DragStartedEventArgs e )
	{
		isFollowing =false;

		MouseWindowInfo.ScreenPoint p;
		MouseWindowInfo.GetCursorPosition( out p );

		// The first press only sets the start point; nothing is recorded.
		if(Points.Count == 0)
		{
			FirstPoint =p;

			lineEndX = p.X/dpiX;
			lineEndY = p.Y/dpiY;

			return;
		}

		//Pridedame atstumą nuo paskutinės linijos galo iki pelės.
		pendingX += p.X /dpiX-lineEndX;
		pendingY += p.Y/dpiY-lineEndY;

		AddLine();
	}
}
