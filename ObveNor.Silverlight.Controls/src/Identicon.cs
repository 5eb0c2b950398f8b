/*
 * Renders an identicon: a 32-bit code is split into bit fields that choose a patch shape, an
 * invert bit and a quarter-turn for the centre, the four side cells and the four corner cells,
 * plus a 15-bit foreground colour. The first instance built fills static tables of template
 * polygons on a 0..4 grid, patch flags and centre choices, and all instances share them.
 * GenerateIdenticonImage picks a whole-number scale, and GenerateIdenticonCanvas stores it in
 * _curScale and lays patches onto a 3×3 grid of cells 4 units wide. The draw helpers copy each
 * template's points, scaled, into a fresh Polygon, then position and rotate it. Codes come from
 * IdenticonUtil through the static ConvertIpToIdenticonCode overloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ObveNor.Silverlight.Controls
{
	public class Identicon : Control
	{
		public Identicon()
		{
			DefaultStyleKey = typeof( Identicon );
			// The static tables are built by the first instance only; later instances reuse them.
			if ( !_initialized )
			{
				_initialized = true;
				Initialize();
			}
		}

		/// <summary>
		/// Every template uses coordinates in 0..4 on both axes, so the draw helpers only multiply
		/// each point by _curScale to fit a cell.
		/// </summary>
		private static void Initialize()
		{
			//patterns
			_sLpatch0 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 0, 0 ),
						         new Point( 4, 0 ),
						         new Point( 4, 4 ),
						         new Point( 0, 4 ),
					         },
			};

			// Right triangle filling the upper-left half of the cell.
			_sLpatch1 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 0, 0 ),
						         new Point( 4, 0 ),
						         new Point( 0, 4 ),
					         },
			};

			// Triangle with its apex at the top middle and its base along the bottom edge.
			_sLpatch2 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 2, 0 ),
						         new Point( 4, 4 ),
						         new Point( 0, 4 ),
					         },
			};

			_sLpatch3 =
				new System.Windows.Shapes.Polygon
				{
					Points = new System.Windows.Media.PointCollection
						         {
							         new Point( 2, 0 ),
							         new Point( 4, 2 ),
							         new Point( 2, 2 ),
							         new Point( 2, 4 ),
							         new Point( 0, 2 ),
							         new Point( 2, 2 ),
						         },
				};

			// Vertical bar over the middle half of the cell, x from 1 to 3.
			_sLpatch4 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 1, 0 ),
						         new Point( 3, 0 ),
						         new Point( 3, 4 ),
						         new Point( 1, 4 ),
					         },
			};

			_sLpatch5 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 0, 0 ),
						         new Point( 4, 2 ),
						         new Point( 4, 4 ),
						         new Point( 2, 4 ),
					         },
			};

			_sLpatch6 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 2, 0 ),
						         new Point( 4, 4 ),
						         new Point( 2, 4 ),
						         new Point( 3, 2 ),
						         new Point( 1, 2 ),
						         new Point( 2, 4 ),
						         new Point( 0, 4 ),
					         },
			};

			_sLpatch7 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 0, 0 ),
						         new Point( 4, 2 ),
						         new Point( 2, 4 ),
					         },
			};

			// Half-size square against the top edge, centred horizontally; centre choice 1 uses
			// it.
			_sLpatch8 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 1, 0 ),
						         new Point( 3, 0 ),
						         new Point( 3, 2 ),
						         new Point( 1, 2 ),
					         },
			};

			_sLpatch9 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
								 new Point( 4, 0 ),
								 new Point( 0, 4 ),
						         new Point( 0, 2 ),
						         new Point( 2, 2 ),
								 new Point( 2, 0 ),
					         },
			};

			_sLpatch10 =
				new System.Windows.Shapes.Polygon
				{
					Points = new System.Windows.Media.PointCollection
						         {
							         new Point( 3, 0 ),
							         new Point( 4, 0 ),
							         new Point( 4, 1 ),
							         new Point( 1, 4 ),
							         new Point( 0, 4 ),
							         new Point( 0, 3 ),
						         },
				};


			_sLpatch11 =
				new System.Windows.Shapes.Polygon
				{
					Points = new System.Windows.Media.PointCollection
						         {
							         new Point( 0, 0 ),
							         new Point( 1, 0 ),
							         new Point( 1, 2 ),
							         new Point( 2, 2 ),
							         new Point( 2, 3 ),
							         new Point( 4, 3 ),
							         new Point( 4, 4 ),
							         new Point( 1, 4 ),
							         new Point( 1, 3 ),
							         new Point( 0, 3 ),
						         },
				};

			_sLpatch12 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 2, 1 ),
						         new Point( 4, 3 ),
						         new Point( 0, 3 ),
					         },
			};

			// Triangle pointing from the left edge to the cell's middle; slot 14 is its mirror
			// from the right edge.
			_sLpatch13 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 0, 1 ),
						         new Point( 2, 2 ),
						         new Point( 0, 3 ),
					         },
			};
			_sLpatch14 = new System.Windows.Shapes.Polygon
			{
				Points = new System.Windows.Media.PointCollection
					         {
						         new Point( 4, 1 ),
						         new Point( 4, 3 ),
						         new Point( 2, 2 ),
					         },
			};
			// Indexed by a 4-bit type, so it has 16 entries, and slot 15 repeats the full square
			// so that every value 0..15 names a shape.
			_sLpatchTypes =
				new[]
					{
						_sLpatch0, _sLpatch1, _sLpatch2, _sLpatch3,
						_sLpatch4, _sLpatch5, _sLpatch6, _sLpatch7,
						_sLpatch8, _sLpatch9, _sLpatch10, _sLpatch11,
						_sLpatch12, _sLpatch13, _sLpatch14, _sLpatch0,
					};
			// Parallel to _sLpatchTypes. ShowPatch reads only the bit of value 2, which is set
			// only for slot 15, so that square is drawn when its invert bit is set rather than
			// clear.
			_patchFlags =
				new byte[]
					{
						1, 0, 0, 0,
						1, 0, 0, 0,
						1, 0, 0, 0,
						0, 0, 0, 3,
					};
			// Maps the 2-bit centre field to a slot: 0 gives the full square, 1 the half-size
			// square (8), 2 slot 3 and 3 slot 15.
			_centerPatchTypes =
				new[]
					{
						0, 8, 3, 15,
					};
		}
		// Generate Identicon code from ipAddress
		public static int ConvertIpToIdenticonCode( string ipAddress )
		{
			// The returned int is the bit-packed code that GenerateIdenticonImage takes.
			return IdenticonUtil.Code( ipAddress );
		}
		// Generate Identicon code from ipAddress and key
		public static int ConvertIpToIdenticonCode( string ipAddress, string salt )
		{
			// The salt is set on shared static state for just this call and set back to null
			// afterwards, so a later unsalted call does not pick it up.
			IdenticonUtil.Salt = salt;
			int code = IdenticonUtil.Code( ipAddress );
			IdenticonUtil.Salt = null;
			return code;
		}

		// Generate Identicon WriteableBitmap from Identicon code
		// Size of WriteableBitmap is length of size
		protected WriteableBitmap GenerateIdenticonImage( int code, double size )
		{
			// Clamping to 12..500 keeps the scale below between 1 and floor(500/12) = 41.
			if ( size < 12.0 )
			{
				size = 12.0;
			}
			if ( size > 500.0 )
			{
				size = 500.0;
			}
			// One scale unit per twelfth of the size, rounded down; e.g. 100 gives floor(8.33) = 8
			// and a 96×96 canvas, so the bitmap can be smaller than size.
			double s = Math.Floor( size / 12.0 );
			Canvas c = GenerateIdenticonCanvas( code, s );
			// Renders the canvas into a bitmap with no extra transform.
			return new WriteableBitmap( c, null );
		}

		// Draw Identicon to a Canvas
		private double _curScale = 1.0D;

		private Canvas GenerateIdenticonCanvas( int code, double scale )
		{
			// Kept in a field because the draw helpers and the PolygonCenter, PolygonWidth and
			// PolygonHeight properties read it, so they must all run after this line.
			_curScale = scale < 0 ? 1 : scale;
			var canvas =
				new Canvas
					{
						Background = new SolidColorBrush( Colors.White ),
						Width = 12 * _curScale,
						Height = 12 * _curScale,
					};

			canvas.Background = new SolidColorBrush( Colors.LightGray );

			// draw patterns
			double left = 0.0;
			foreach ( var patt in _sLpatchTypes )
			{
				var p = new Polygon();
				foreach ( var point in patt.Points )
				{
					p.Points.Add( new Point( point.X * _curScale, point.Y * _curScale ) );
				}
				p.RenderTransformOrigin = new Point( 0.0, 0.0 );
				p.Fill = new SolidColorBrush( Colors.Blue );
				Canvas.SetTop( p, -5.0 * _curScale );
				Canvas.SetLeft( p, left );
				canvas.Children.Add( p );
				left += 7.0 * _curScale;
			}

			// draw center patch
			int centerType = _centerPatchTypes[ code & 3 ];
			// Bit layout of code: 0–1 centre choice, 2 centre invert, 3–6 corner type, 7 corner
			// invert, 8–9 centre turn, 10–13 side type, 14 side invert, 15–16 side turn, 16–20
			// blue, 21–25 green, 27–31 red.
			bool centerInvert = ( ( ( code >> 2 ) & 1 ) != 0 );
			int cornerType = ( ( code >> 3 ) & 15 );
			bool cornerInvert = ( ( ( code >> 7 ) & 1 ) != 0 );
			int centerTurn = ( ( code >> 8 ) & 3 );
			int sideType = ( ( code >> 10 ) & 15 );
			bool sideInvert = ( ( ( code >> 14 ) & 1 ) != 0 );
			int sideTurn = ( ( code >> 15 ) & 3 );
			int blue = ( ( code >> 16 ) & 31 );
			int green = ( ( code >> 21 ) & 31 );
			// The shift is arithmetic when code is negative, but the mask keeps only bits 27 to
			// 31.
			int red = ( ( code >> 27 ) & 31 );
			// Each 5-bit channel is shifted left by 3 to span 0..248; e.g. 31 becomes 248 and 1
			// becomes 8.
			var foreColor =
				System.Windows.Media.Color.FromArgb( 255, (byte)( red << 3 ), (byte)( green << 3 ), (byte)( blue << 3 ) );
			// The centre anchor is the canvas middle (6s, 6s); SlDrawCenterPatch subtracts half a
			// cell to fill the middle cell.
			if ( ShowPatch( centerType, centerInvert ) )
			{
				SlDrawCenterPatch( canvas, 6.0 * _curScale, 6.0 * _curScale, centerType, centerTurn, foreColor );
			}

			// draw side patch
			if ( ShowPatch( sideType, sideInvert ) )
			{
				// Anchors are the midpoints of the canvas edges, and each side takes the next
				// quarter-turn, wrapped modulo 4 in SlDrawSidePatch; e.g. sideTurn 3 gives 270, 0,
				// 90 and 180 degrees for top, right, bottom and left.
				SlDrawSidePatch( canvas, 6.0 * _curScale, 0.0, sideType, sideTurn++, foreColor, PatchPosition.Top );
				SlDrawSidePatch( canvas, 6.0 * _curScale * 2.0, 6.0 * _curScale, sideType, sideTurn++, foreColor, PatchPosition.Right );
				SlDrawSidePatch( canvas, 6.0 * _curScale, 6.0 * _curScale * 2.0, sideType, sideTurn++, foreColor, PatchPosition.Bottom );
				SlDrawSidePatch( canvas, 0.0, 6.0 * _curScale, sideType, sideTurn, foreColor, PatchPosition.Left );
			}

			// draw corner patch
			if ( ShowPatch( cornerType, cornerInvert ) )
			{
				// Corners start from the centre's turn field and step it by one per corner,
				// clockwise from top-left; the anchors are the canvas corners.
				SlDrawCornerPatch( canvas, 0.0, 0.0, cornerType, centerTurn++, foreColor, PatchPosition.TopLeft );
				SlDrawCornerPatch( canvas, 6.0 * _curScale * 2.0, 0.0, cornerType, centerTurn++, foreColor, PatchPosition.TopRight );
				SlDrawCornerPatch(
					canvas, 6.0 * _curScale * 2.0, 6.0 * _curScale * 2.0, cornerType, centerTurn++, foreColor,
					PatchPosition.BottomRight );
				SlDrawCornerPatch( canvas, 0.0, 6.0 * _curScale * 2.0, cornerType, centerTurn, foreColor, PatchPosition.BottomLeft );
			}
			return canvas;
		}

		/// <summary>
		/// A patch is drawn when its invert bit is clear, unless its type's flag has the bit of
		/// value 2, which flips that; e.g. type 15 is drawn when invert is set and skipped when it
		/// is clear.
		/// </summary>
		private static bool ShowPatch( int patchNum, bool invert )
		{
			patchNum %= _sLpatchTypes.Length;
			if ( ( _patchFlags[ patchNum ] & 2 ) != 0 )
			{
				invert = !invert;
			}
			return !invert;
		}

		// Draw center patch
		private void SlDrawCenterPatch(
			Canvas g, double x, double y, int patch, int turn, System.Windows.Media.Color fore )
		{
			patch %= _sLpatchTypes.Length;
			var p = new Polygon();
			// Points are copied and scaled into a new Polygon for each draw, so the shared static
			// templates are never attached to a canvas.
			foreach ( var point in _sLpatchTypes[ patch ].Points )
			{
				p.Points.Add( new Point( point.X * _curScale, point.Y * _curScale ) );
			}
			p.Fill = new SolidColorBrush( fore );
			p.Stroke = null;
			// Anchor minus half a cell: (6s − 2s, 6s − 2s) = (4s, 4s), the top-left of the middle
			// cell.
			var pos = PolygonCenter;
			Canvas.SetLeft( p, ( x - pos.X ) );
			Canvas.SetTop( p, ( y - pos.Y ) );
			// Quarter turns, as for the corners, so turn 0..3 gives 0, 90, 180 or 270 degrees about
			// the cell's middle and the patch stays in its cell.
			var rotation = new RotateTransform
			{
				Angle = turn * 90,
				CenterX = PolygonWidth / 2,
				CenterY = PolygonHeight / 2,
			};
			p.RenderTransform = rotation;
			g.Children.Add( p );
		}

		// Draw corner patch
		private void SlDrawCornerPatch(
			Canvas g, double x, double y, int patch, int turn, System.Windows.Media.Color fore, PatchPosition pos )
		{
			patch %= _sLpatchTypes.Length;
			// The caller's incremented turn can reach centreTurn + 3, up to 6, so it is wrapped to
			// 0..3.
			turn %= 4;
			var p = new Polygon();
			foreach ( var point in _sLpatchTypes[ patch ].Points )
			{
				p.Points.Add( new Point( point.X * _curScale, point.Y * _curScale ) );
			}
			p.Fill = new SolidColorBrush( fore );
			p.Stroke = null;
			// With the origin at (0, 0), the rotation centre (2s, 2s) is in the polygon's own
			// coordinates, the middle of its 4s×4s cell, so a turn keeps the patch inside its
			// cell.
			p.RenderTransformOrigin = new Point( 0.0, 0.0 );

			var rotation = new RotateTransform
			{
				Angle = turn * 90,
				CenterX = PolygonWidth / 2,
				CenterY = PolygonHeight / 2,
			};

			p.RenderTransform = rotation;

			// Right and bottom anchors step back a full cell, 2 × PolygonCenter = 4s, so each
			// corner patch lands at a left and top of 0 or 8s.
			switch ( pos )
			{
				case PatchPosition.TopLeft:
					Canvas.SetLeft( p, x );
					Canvas.SetTop( p, y );
					break;
				case PatchPosition.TopRight:
					Canvas.SetLeft( p, ( x - PolygonCenter.X * 2 ) );
					Canvas.SetTop( p, y );
					break;
				case PatchPosition.BottomRight:
					Canvas.SetLeft( p, ( x - PolygonCenter.X * 2 ) );
					Canvas.SetTop( p, ( y - PolygonCenter.Y * 2 ) );
					break;
				case PatchPosition.BottomLeft:
					Canvas.SetLeft( p, x );
					Canvas.SetTop( p, ( y - PolygonCenter.Y * 2 ) );
					break;
			}

			g.Children.Add( p );
		}

		// Draw side patch
		private void SlDrawSidePatch(
			Canvas g, double x, double y, int patch, int turn, System.Windows.Media.Color fore, PatchPosition pos )
		{
			patch %= _sLpatchTypes.Length;
			// Wrapped because the caller passes sideTurn + 3 to the last side.
			turn %= 4;
			var p = new Polygon();
			foreach ( var point in _sLpatchTypes[ patch ].Points )
			{
				p.Points.Add( new Point( point.X * _curScale, point.Y * _curScale ) );
			}
			p.Fill = new SolidColorBrush( fore );
			p.Stroke = null;
			p.RenderTransformOrigin = new Point( 0.0, 0.0 );

			var rotation = new RotateTransform
			{
				Angle = turn * 90,
				CenterX = PolygonWidth / 2,
				CenterY = PolygonHeight / 2,
			};
			p.RenderTransform = rotation;

			// Along its edge a side patch is centred by subtracting half a cell, and on the right
			// and bottom edges it steps back a full cell; e.g. Right at (12s, 6s) lands at (8s,
			// 4s).
			switch ( pos )
			{
				case PatchPosition.Top:
					Canvas.SetLeft( p, ( x - PolygonCenter.X ) );
					Canvas.SetTop( p, y );
					break;
				case PatchPosition.Right:
					Canvas.SetLeft( p, ( x - PolygonCenter.X * 2 ) );
					Canvas.SetTop( p, ( y - PolygonCenter.Y ) );
					break;
				case PatchPosition.Bottom:
					Canvas.SetLeft( p, ( x - PolygonCenter.X ) );
					Canvas.SetTop( p, ( y - PolygonCenter.Y * 2 ) );
					break;
				case PatchPosition.Left:
					Canvas.SetLeft( p, x );
					Canvas.SetTop( p, ( y - PolygonCenter.Y ) );
					break;
			}

			g.Children.Add( p );
		}

		/// <summary>
		/// Half of the 4-unit template size in pixels; with scale 8 it is (16, 16). It reads
		/// _curScale, so it is only right after GenerateIdenticonCanvas has set it.
		/// </summary>
		private Point PolygonCenter
		{
			get { return new Point( ( 4 * _curScale ) / 2, ( 4 * _curScale ) / 2 ); }
		}

		private double PolygonHeight
		{
			get { return ( 4 * _curScale ); }
		}

		private double PolygonWidth
		{
			get { return ( 4 * _curScale ); }
		}

		#region Nested type: PatchPosition

		/// <summary>
		/// SlDrawSidePatch handles only the four side values and SlDrawCornerPatch only the four
		/// corner values; a value from the other group matches no case, so no position is set.
		/// </summary>
		private enum PatchPosition : int
		{
			Top,
			Right,
			Bottom,
			Left,
			TopLeft,
			TopRight,
			BottomRight,
			BottomLeft
		}

		#endregion

		/// <summary>
		/// Guards the one-time static setup done by the constructor.
		/// </summary>
		private static bool _initialized;

		#region Patterns

		// patterns
		private static System.Windows.Shapes.Polygon _sLpatch0;

		private static System.Windows.Shapes.Polygon _sLpatch1;

		private static System.Windows.Shapes.Polygon _sLpatch2;

		private static System.Windows.Shapes.Polygon _sLpatch3;

		private static System.Windows.Shapes.Polygon _sLpatch4;

		private static System.Windows.Shapes.Polygon _sLpatch5;

		private static System.Windows.Shapes.Polygon _sLpatch6;

		private static System.Windows.Shapes.Polygon _sLpatch7;

		private static System.Windows.Shapes.Polygon _sLpatch8;

		private static System.Windows.Shapes.Polygon _sLpatch9;

		private static System.Windows.Shapes.Polygon _sLpatch10;

		private static System.Windows.Shapes.Polygon _sLpatch11;

		private static System.Windows.Shapes.Polygon _sLpatch12;

		private static System.Windows.Shapes.Polygon _sLpatch13;

		private static System.Windows.Shapes.Polygon _sLpatch14;

		private static Polygon[] _sLpatchTypes;

		private static int[] _centerPatchTypes;

		private static byte[] _patchFlags;

		#endregion
	}
}
