/*
 * Keeps one shared skin holder, built by CreateMIVENIXSkin and reached through mivenixSkin.
 * DeclareSkinWinControl walks a control tree recursively, and DeclareSkinControl picks a skin name
 * from each control's type. ApplySkin only records that name as the last applied one, and only
 * when a skin object is present.
 */
using System;
using System.Windows.Forms;

namespace MIVENIX
{
	public class MIVENIXSkin
	{
		/// <summary>
		/// Null until a Create call, so mivenixSkin returns null before then.
		/// </summary>
		private static MIVENIXSkin _mivenixSkin = null;
		public const string FormEnfant = "FormEnfant";
		/// <summary>
		/// Static, so the last name is shared by every instance.
		/// </summary>
		private static string SkinName = "";// dernier nom appliqué
		private object _Skin;
		
		public static void CreateMIVENIXSkin(object vSkin, string filename)
		{
			_mivenixSkin = new MIVENIXSkin(vSkin, filename); 
		}
		public static void CreateMIVENIXSkin(string filename)
		{
			_mivenixSkin = new MIVENIXSkin(new object(), filename); 
		}
		/// <summary>
		/// The file name is accepted but not stored.
		/// </summary>
		private MIVENIXSkin(object vSkin, string filename)
		{
			_Skin = vSkin;
		}
		public static MIVENIXSkin mivenixSkin
		{
			get{return(_mivenixSkin);}
		}
		private object Skin
		{
			get{return(_Skin);}
		}
        
	
		/// <summary>
		/// Fonctions d'application des skins
		/// </summary>
		public void ApplySkin(Control control, string vSkinName)
		{
			try
			{
				// With no skin object nothing is recorded; an empty name leaves the previous name
				// in place.
				if(Skin==null) return;
				if(vSkinName != "")
					SkinName = vSkinName;
			}

			catch{}
		}
		

		/// <summary>
		/// Les methodes suivantes permettent de déclarer l'application d'un skin avec nom controle en clé 
		/// </summary>
		public void DeclareSkinWinControl(Control control)
		{
			//applique le skin au control
			DeclareSkinControl(control);

			//applique le skin aux sous-controles
			for(int i=0; i<control.Controls.Count; i++)
			{ 
				// Containers are passed to DeclareSkinWinControl, which skins the container itself
				// and then its children.
				if(isConteneur(control.Controls[i]))
					DeclareSkinWinControl(control.Controls[i]);
				else 
					DeclareSkinControl(control.Controls[i]);
			}
		}
		public void DeclareSkinControl(Control control)
		{
			// GroupBox is tested before Panel, and a TabPage also matches Panel and gets the panel
			// skin. Types with no match, such as Label or Form, get no ApplySkin call.
			if(control is GroupBox)
			{
				ApplySkin(control, "PanelCarreTitreBeige");
				return;
			}
			if(control is Panel)
			{
				ApplySkin(control, "PanelRondNoTitreGris");
				return;
			}
			if(control is RadioButton)
			{
				ApplySkin(control, "RadioButton");
				return;
			}
			if(control is CheckBox)
			{
				ApplySkin(control, "CheckBox");
				return;
			}
			if(control is TextBox)
			{
				ApplySkin(control, "Edit");
				return;
			}
			if(control is Button)
			{
				ApplySkin(control, "Button");
				return;
			}
		}
        
		private Boolean isConteneur(Control Control)
		{
			// A Form or TabControl counts as a container and is walked, even though
			// DeclareSkinControl gives it no skin of its own.
			return ((Control is TabPage) || (Control is  Panel) ||(Control is  TabControl) || (Control is Form) || (Control is GroupBox)) ;
		}
	}
}
