/*
 * Mutable property holder with no logic of its own, so callers assign and update all values.
 */
using System.Collections.Generic;
using System.Drawing;
using BIMVision;

namespace LabelITPlugin
{
	/// <summary>
	/// ParameterSums starts null and must be assigned before any totals are added.
	/// </summary>
	public class LabelData
	{
		//Label名字
		public string Name {get;set;}
		
		//表格顏色
		public Color WinColor {get;set;}

		//Label顏色
		public ColorRGB Color {get;set;}
		
		//某label有幾個元素.
		public int Count {get;set;}
		
		//某lable的所有參數
		public Dictionary<string, double> ParameterSums {get;set;}

		//屬性是否可見，預設為 true
		public bool IsVisible { get; set; } = true;

	}
}
