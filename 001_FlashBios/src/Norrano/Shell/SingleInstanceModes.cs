/*
 * Single-instance modes; zero means the setting was never made.
 */
namespace Norrano.Shell
{
    public enum SingleInstanceModes
    {
        NotInited = 0,	//单实例未初始化
        ForEveryUser = 1	//在所有用户下单实例
    }

}
