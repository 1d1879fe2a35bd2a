using System;
using Microsoft.Win32;

namespace ctrllib
{
    /// <summary>
    /// Values of the Color setting; each name is also the name of that skin's assembly.
    /// </summary>
    public enum GuiSkinColor
    {
        BlueSkin = 0,
        OrangeSkin = 1,
        GreenSkin = 2,
        RedSkin = 3
    }

    /// <summary>
    /// Reads the suite's skin colour, the Color value under HKLM SOFTWARE\NORRANO\AppCenter in the
    /// 32-bit view; blue when it is missing or unknown.
    /// </summary>
    public class GuiSkinInfo
    {
        const string REG_APP_CENTER_KEY = @"SOFTWARE\NORRANO\AppCenter";
        const string REG_WQL_HIV = "HKEY_LOCAL_MACHINE";
        const string REG_WQL_APP_CENTER_KEY = @"SOFTWARE\\NORRANO\\AppCenter";
        const string REG_COLOR_NAME = "Color";

        public void GetColor(out GuiSkinColor color)
        {
            color = GuiSkinColor.BlueSkin;

            try
            {
                int value = int.Parse(ReadColorValue().ToString());
                if (Enum.IsDefined(typeof(GuiSkinColor), value))
                {
                    color = (GuiSkinColor)value;
                }
            }
            catch (Exception)
            {
            }
        }

        public void GetColorName(GuiSkinColor color, out string colorName)
        {
            colorName = Enum.IsDefined(typeof(GuiSkinColor), color) ? color.ToString() : GuiSkinColor.BlueSkin.ToString();
        }

        public bool IsRegisterKeyExist()
        {
            try
            {
                return ReadColorValue() != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void GetWqlSyntaxForRegisterKeyPath(out string pWqlSyntax)
        {
            pWqlSyntax = string.Format("SELECT * FROM RegistryValueChangeEvent " +
                          "WHERE Hive='{0}' " +
                          "AND KeyPath='{1}' " +
                          "AND ValueName='{2}'", REG_WQL_HIV, REG_WQL_APP_CENTER_KEY, REG_COLOR_NAME);
        }

        private object ReadColorValue()
        {
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey appCenterKey = localKey.OpenSubKey(REG_APP_CENTER_KEY);
            return appCenterKey.GetValue(REG_COLOR_NAME);
        }
    }
}
