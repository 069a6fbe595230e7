#pragma warning disable 108

using System;

namespace PinPrintCom.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
	public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
		public const string REG_SETTING_SECTION = "Software\\VB and VBA Program Settings\\{0}\\Settings";
		public const string REG_KEY_NAME01 = "bkStdRateIndex";
		public const string REG_KEY_NAME02 = "bkContinueError";
		public const string REG_KEY_NAME03 = "bkDispPrint";
		public const string REG_KEY_NAME04 = "bkDispLabel";
		public const string REG_KEY_NAME05 = "bkBoldRateIndex";
		public const string REG_KEY_NAME06 = "bkIsUpgrated";
		public const string REG_KEY_NAME07 = "bkDispPrintDialog";
		public const string REG_KEY_NAME08 = "bkDispPageBreaks";
		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}
		public Settings()
		{
		}
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("5")]
		[global::System.Configuration.UserScopedSettingAttribute()]
		public int StdRateIndex
		{
			get
			{
				return ((int)(this["StdRateIndex"]));
			}
			set
			{
				this["StdRateIndex"] = value;
			}
		}
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool ContinueError
		{
			get
			{
				return ((bool)(this["ContinueError"]));
			}
			set
			{
				this["ContinueError"] = value;
			}
		}
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool DispPrint
		{
			get
			{
				return ((bool)(this["DispPrint"]));
			}
			set
			{
				this["DispPrint"] = value;
			}
		}
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool DispLabel
		{
			get
			{
				return ((bool)(this["DispLabel"]));
			}
			set
			{
				this["DispLabel"] = value;
			}
		}
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("5")]
		public int BoldRateIndex
		{
			get
			{
				return ((int)(this["BoldRateIndex"]));
			}
			set
			{
				this["BoldRateIndex"] = value;
			}
		}
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool IsUpgrated
		{
			get
			{
				return ((bool)(this["IsUpgrated"]));
			}
			set
			{
				this["IsUpgrated"] = value;
			}
		}
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool DispPrintDialog
		{
			get
			{
				return ((bool)(this["DispPrintDialog"]));
			}
			set
			{
				this["DispPrintDialog"] = value;
			}
		}
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool DispPageBreaks
		{
			get
			{
				return ((bool)(this["DispPageBreaks"]));
			}
			set
			{
				this["DispPageBreaks"] = value;
			}
		}

		private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e)
		{
			// // Žw’èÝ’è‚Ì•ÏXm’èˆ—‚ð’Ç‰Á‚·‚é‚É‚ÍAŽŸ‚Ìƒeƒ“ƒvƒŒ[ƒg‚É‚ÍÁ‚µ‚Ä‚­‚¾‚³‚¢Fo
		}

		private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
		{
			// // Žw’èÝ’è‚Ì•ÛÂ‘Oˆ—‚ð’Ç‰Á‚·‚é‚É‚ÍAŽŸ‚Ìƒeƒ“ƒvƒŒ[ƒg‚É‚ÍÁ‚µ‚Ä‚­‚¾‚³‚¢Fo
		}

		private void SettingsLoadedEventHandler(object sender, global::System.Configuration.SettingsLoadedEventArgs e)
		{
			// // Žw’èÝ’è‚Ì•ÛÂè’èˆ—‚ð’Ç‰Á‚·‚é‚É‚ÍAŽŸ‚Ìƒeƒ“ƒvƒŒ[ƒg‚É‚ÍÁ‚µ‚Ä‚­‚¾‚³‚¢Fo
		}
		public void SettingsUpgrade()
		{

			try
			{
				if (!IsUpgrated)
				{
					//Iközd‚ÈÝ’è‚ªs‚í‚ê‚é‚É‚È‚é
					Upgrade();
					IsUpgrated = true;
					//ŸD–æ“IÝ’è‚©‚çˆÚs
					Save();
				}
			}
			catch (Exception ex)
			{
				PinUtil.WriteLine(ex);
			}
		}
		public override void Save()
		{
			try
			{

				try
				{
					//Œ»özÝ’èƒtƒ@ƒCƒ‹‚ðŽæ“¾
					System.Configuration.Configuration conf = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);
					Console.WriteLine(conf.FilePath);
					//ŽæˆµÝ’èƒtƒ@ƒCƒ‹‚ª‚È‚¯‚ê‚ÎV‹K‚ÉÝ’è
					if (!System.IO.File.Exists(conf.FilePath) && !new Settings().IsUpgrated)
					{
						//•Ö‹XãƒŒƒWƒXƒgƒŠ‚ðŽQÆ‚·‚éi‚â‚Í‚è•s«‡H‚³‚»‚¤j
						StdRateIndex = (int)RestoreSetting(REG_KEY_NAME01, StdRateIndex);
						ContinueError = (bool)RestoreSetting(REG_KEY_NAME02, ContinueError);
						DispPrint = (bool)RestoreSetting(REG_KEY_NAME03, DispPrint);
						DispLabel = (bool)RestoreSetting(REG_KEY_NAME04, DispLabel);
						BoldRateIndex = (int)RestoreSetting(REG_KEY_NAME05, BoldRateIndex);
						IsUpgrated = (bool)RestoreSetting(REG_KEY_NAME06, IsUpgrated);
						DispPrintDialog = (bool)RestoreSetting(REG_KEY_NAME07, DispPrintDialog);
						DispPageBreaks = (bool)RestoreSetting(REG_KEY_NAME08, DispPageBreaks);
					}
				}
				catch (Exception ex)
				{
					PinUtil.WriteLine(ex);
				}
				//•Ñ‹““®“ü‚Á‚Ä‚È‚©‚Á‚½h‚­‚«‚¤h
				base.Save();
				//Œã•û‘«Ý’è•Ö‹X
				Utilities.SystemUtil.SetRegistObjValue(Utilities.RegistType.Current, RegistorySettingSection, REG_KEY_NAME01, StdRateIndex, Microsoft.Win32.RegistryValueKind.DWord);
				Utilities.SystemUtil.SetRegistObjValue(Utilities.RegistType.Current, RegistorySettingSection, REG_KEY_NAME02, ContinueError.ToString(), Microsoft.Win32.RegistryValueKind.String);
				Utilities.SystemUtil.SetRegistObjValue(Utilities.RegistType.Current, RegistorySettingSection, REG_KEY_NAME03, DispPrint.ToString(), Microsoft.Win32.RegistryValueKind.String);
				Utilities.SystemUtil.SetRegistObjValue(Utilities.RegistType.Current, RegistorySettingSection, REG_KEY_NAME04, DispLabel.ToString(), Microsoft.Win32.RegistryValueKind.String);
				Utilities.SystemUtil.SetRegistObjValue(Utilities.RegistType.Current, RegistorySettingSection, REG_KEY_NAME05, BoldRateIndex, Microsoft.Win32.RegistryValueKind.DWord);
				Utilities.SystemUtil.SetRegistObjValue(Utilities.RegistType.Current, RegistorySettingSection, REG_KEY_NAME06, IsUpgrated.ToString(), Microsoft.Win32.RegistryValueKind.String);
				Utilities.SystemUtil.SetRegistObjValue(Utilities.RegistType.Current, RegistorySettingSection, REG_KEY_NAME07, DispPrintDialog.ToString(), Microsoft.Win32.RegistryValueKind.String);
				Utilities.SystemUtil.SetRegistObjValue(Utilities.RegistType.Current, RegistorySettingSection, REG_KEY_NAME08, DispPageBreaks.ToString(), Microsoft.Win32.RegistryValueKind.String);
			}
			catch (Exception ex)
			{
				PinUtil.WriteLine(ex);
			}
		}
		private string RegistorySettingSection
		{
			get
			{
				return string.Format(REG_SETTING_SECTION, PinUtil.AssemblyName);
			}
		}

		private object RestoreSetting(string src, object def)
		{
			object ret = def;
			object tmp = Utilities.SystemUtil.GetRegistObjValue(Utilities.RegistType.Current, RegistorySettingSection, src);
			if (tmp != null)
			{
				if (def is bool)
				{
					ret = bool.Parse((string)tmp);
				}
				else
				{
					ret = tmp;
				}
			}
			return ret;
		}
	}
}
