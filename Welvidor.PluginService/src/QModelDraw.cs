/*
 * Renders a Qdraw C3dGeometry to a PNG or a DXF file after loading a parameter-set string into it.
 * For PNG, the view mode, camera angle from a ViewDirection, background and dimension-text colours
 * are set on the geometry before drawing to a file path or a memory stream. ViewDirection pairs an
 * eViewDirection with a Finnish UI label. The geometry is changed in place, so these settings stay
 * on it after each call.
 */
using Qdraw;
using System;
using System.Collections.Generic;
using System.IO;

namespace Welvidor.PluginService
{
	public class ViewDirection
	{
		public static Dictionary<eViewDirection, string> DirectionToUiString = new Dictionary<eViewDirection, string>()
		{
			{ eViewDirection.Top, "Ylhäältä" },
			{ eViewDirection.Front, "Edestä" },
			{ eViewDirection.Left, "Vasemmalta" },
			{ eViewDirection.Right, "Oikealta" },
			{ eViewDirection.TopLeft, "Yläkulmasta" }
		};
		
		public eViewDirection direction { get; set; }
		/// <summary>
		/// Every eViewDirection member has an entry in the dictionary, so any defined value
		/// resolves to a label.
		/// </summary>
		public string UiText { get { return DirectionToUiString[direction]; } }
	}

	public class QModelDraw
	{
		#region Init
		#endregion

		/// <summary>
		/// T selects the target: a string is taken as a file path, a MemoryStream is drawn into,
		/// and any other type throws; result is returned as passed in.
		/// </summary>
		public T CreatePNGFile<T>(ViewDirection viewD, C3dGeometry geometry, T result, string qpdParams, short widht,
			short height, bool showDimLines, short r = 255, short g = 255, short b = 255)
		{
			geometry.setQmodelParameterSetValues(qpdParams);

			if (showDimLines)
				geometry.setViewMode(viewMode.VIEWMODE_ORTHOGONAL_3DROTATED);
			else
				geometry.setViewMode(viewMode.VIEWMODE_ORTHOGONAL);

			setDirectionAndAdjustDimLines(geometry, viewD);

			// white background for PNG
			geometry.setRenderBkgColor(r, g, b);

			geometry.setDimtextColor(0, 0, 0);

			bool png_result = true;

			if (typeof(T) == typeof(string))
				png_result = geometry.drawPng((string)(object)result, widht, height);

			if (typeof(T) == typeof(MemoryStream)) 
			{ 
				var ms = (MemoryStream)(object)result;
				png_result = geometry.drawPng(ref ms, widht, height);
			}
			else if (typeof(T) != typeof (MemoryStream) && typeof(T) != typeof(string))
				throw new Exception("Drawing allowed only to filepath or memorystream");

			if (png_result == false)
				throw new Exception("Cannot create png.");

			return result;
		}

		public string CreateDXFFile(C3dGeometry geometry, string filepath, string qpdParams)
		{
			geometry.setQmodelParameterSetValues(qpdParams);

			if (geometry.writeDxf(filepath) == false)
				throw new Exception("Cannot create dxf.");

			return filepath;
		}

		/// <summary>
		/// Only the camera angle changes; Top sets (0, 90) and then rotates horizontally by -90,
		/// and a value outside the switch keeps the previous angle.
		/// </summary>
		private void setDirectionAndAdjustDimLines(C3dGeometry pg, ViewDirection viewD)
		{
			switch (viewD.direction)
			{
				case eViewDirection.Top:
					pg.setViewAngle(0, 90);
					pg.rotateViewAngleHorizontal(-90);
					break;
				case eViewDirection.Left:
					pg.setViewAngle(180, 0);
					break;
				case eViewDirection.Right:
					pg.setViewAngle(0, 0);
					break;
				case eViewDirection.Front:
					pg.setViewAngle(270, 0);
					break;
				case eViewDirection.TopLeft:
					pg.setViewAngle(225, 35);
					break;
			}
		}
	}

	public enum eViewDirection { Top, Front, Right, Left, TopLeft }

}
