/*
 * Holds one product key record and moves it to and from an INI file under the PRODUCT section. The
 * functions number and product key are joined into a CSV line and passed through RAngUtil with its
 * standard key and IV for the Inf entry, while the key and license mode are also written as plain
 * entries. Loading resets every field through InitMember first, then applies Inf, then lets the
 * plain Key and LicenseMode entries override it. The remaining methods turn the enum fields into
 * display text.
 */
using System;
using Utilities;

namespace PinPrintCom {
    public class ProductInfModel {
        /// <summary>
        /// 製品の特徴機能の列挙型
        /// </summary>
        public enum FunctionMode {
            None,
            NotifyUseage,
        }

        /// <summary>
        /// このシリアら物の状態
        /// </summary>
        public enum StateMode {
            Before_Create,
            After_Create,
            Cancel
        }

        /// <summary>
        /// 有効期限の列挙型
        /// </summary>
        public enum LicenseMode {
            Normal,
            Every_Year
        }

        public string			ProductKey;			// 製品キー
		public FunctionMode		Functions;			// 製品の使える機能
        public string CompanyName;     // 有効先の会社名
        public string PostName;        // 有効先の所属部課

        /// <summary>
        /// ライセンスの生成日時
        /// </summary>
        public DateTime GenerateDate;

        /// <summary>
        /// ライセンスを生成したユーザー
        /// </summary>
        public string GenerateUser;

        /// <summary>
        /// プロダクトキーの作成日時
        /// </summary>
        public DateTime MakingDate;

        /// <summary>
        /// キー作成者
        /// </summary>
        public string MakingUser;

        /// <summary>
        /// キーの取消日時
        /// </summary>
        public DateTime CancelDate;

        /// <summary>
        /// キー取消者
        /// </summary>
        public string CancelUser;

        /// <summary>
        /// 状態
        /// </summary>
        public StateMode State;

        /// <summary>
        /// 有効期限
        /// </summary>
        public LicenseMode License;

        public ProductInfModel() {
            InitMember();
        }

        /// <summary>
        /// メンバーを初期化します。
        /// </summary>
        private void InitMember() {
			Functions			 = FunctionMode.None;
            ProductKey           = "";

            // DateTime.MinValue and empty strings mark unset values; GetStateMode relies on the
            // empty user names to report Before_Create.
            GenerateDate         = DateTime.MinValue;
            GenerateUser         = "";

            MakingDate           = DateTime.MinValue;
            MakingUser           = "";

            CancelDate           = DateTime.MinValue;
            CancelUser           = "";

            CompanyName          = "";
            PostName             = "";

            State                = StateMode.Before_Create;
            License              = LicenseMode.Normal;
        }

		/// <summary>
		/// シリアル情報を暗号化して取得します。
		/// </summary>
		/// <returns>暗号化したシリアル情報</returns>
		public string GetEncryptProductInf() {
			// Field order in the CSV line, functions number first and key second, must match the
			// indexes read back in SetEncryptProductInf; NotifyUseage, for example, is written as
			// 1.
			return RAngUtil.EncryptString( StrUtil.CreateCSVLine( true,((int)Functions).ToString(),ProductKey ),
				RAngUtil.StandardKey,RAngUtil.StandardIV );
		}	// public string GetEncryptProductInf()


		/// <summary>
		/// シリアル情報(暗号化済み)をセットします
		/// </summary>
		/// <param name="szEncryptString">暗号化済みシリアル情報</param>
        public void SetEncryptProductInf( string szEncryptString) {
			// Resetting first means a null, empty or unreadable input leaves defaults rather than
			// values from an earlier call; it also clears the dates, users, company, post, state
			// and license.
			InitMember();

			if (string.IsNullOrEmpty(szEncryptString))
				return;

			try {
				string szProductInf = 
						RAngUtil.DecryptString(szEncryptString,
							       RAngUtil.StandardKey,
							       RAngUtil.StandardIV);

				string[] arrVal = StrUtil.SplitCSVStringEx(szProductInf);
				// The cast does not check the range, so a stored 5 yields an undefined
				// FunctionMode; a missing field or a non-number throws and is caught below.
				Functions  = (FunctionMode)int.Parse(arrVal[0]);
				ProductKey = arrVal[1];
			} catch {
				InitMember();
			}
		}	//		public void SetEncryptProductInf( string szEncryptString)


		/// <summary>
		/// シリアル情報をセーブします。
		/// </summary>
		public void SaveProductFile(string szFilePath) {
			IniFileModel iniFile = new IniFileModel(szFilePath);

            iniFile.WriteString("PRODUCT", "Key", ProductKey);     // プロダクトキーは後からでも編集可能にするために、暗号化しない
			iniFile.WriteString("PRODUCT","Inf",GetEncryptProductInf());
            iniFile.WriteString("PRODUCT", "LicenseMode", ((int)License).ToString());
        }	//			public void SaveProductFile(string szFilePath)

		/// <summary>
		/// シリアル情報をロードします。
		/// </summary>
		/// <param name="szFilePath">ロードするファイルパス</param>
		public void LoadProductFile(string szFilePath) {
			IniFileModel iniFile = new IniFileModel(szFilePath);
			// Inf is applied first because SetEncryptProductInf resets every field; reading Key
			// and LicenseMode afterwards keeps their values.
			SetEncryptProductInf(iniFile.ReadString("PRODUCT", "Inf", ""));
			// The plain Key entry wins over the key inside Inf; when the entry is absent, the
			// decoded key, or an empty string, stays.
			ProductKey = iniFile.ReadString("PRODUCT", "Key", ProductKey);
			// With no LicenseMode entry the default is the current License, which after the reset
			// is Normal, written as 0.
			License = (LicenseMode)int.Parse(iniFile.ReadString("PRODUCT", "LicenseMode", ((int)License).ToString()));
        }


        /// <summary>
        /// 比較用文字列の取得
        /// </summary>
        public string GetFunctionsText() {

            string szValue = "";

            // Only NotifyUseage gives the mark; None gives an empty string.
            if (Functions == FunctionMode.NotifyUseage) {
                szValue = "○";
            }   // if (Functions == FunctionMode.NotifyUseage)

            return szValue;
        }

        public StateMode GetStateMode() {
            StateMode mode = StateMode.Before_Create;

            // A cancel user takes precedence over a making user, so a key both made and cancelled
            // reports Cancel; the result is returned without being stored in State.
            if( CancelUser != "") {
                mode = StateMode.Cancel;    // 取消済みか？
            } else if( MakingUser != "") {
                mode = StateMode.After_Create;  // 作成済みか？
            }


            return mode;
        }

        public string GetStateText() {
            string text = "作成待ち";

            // Reads the stored State field rather than calling GetStateMode, so the text follows
            // whatever State was last set to.
            if (State == StateMode.Cancel) {
                text = "取消済み";
            } else if( State == StateMode.After_Create) {
                text = "作成済み";
            }

            return text;
        }

        public string GetLicenseText() {
            string text = "コーポレート";

            // Any value other than Every_Year, including Normal, gives the corporate text.
            if (License == LicenseMode.Every_Year) {
                text = "年間";
            }

            return text;
        }

    }
}
