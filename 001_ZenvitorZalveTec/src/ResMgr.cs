/*
 * Chooses the image table once, in the static constructor: the large table when DpiHelper.Scaled
 * is true, otherwise the normal one.
 */
namespace Zenvitor.ZalveTec
{
    /// <summary>
    /// 资源管理器
    /// </summary>
    class ResMgr
    {
        static private IResTable table;
        static public IResTable Table {
            get { return table; }
        }
        static ResMgr()
        {
            if (DpiHelper.Scaled)
                table = new LargeCustomResTable();
            else
                table = new NormalCustomResTable();
        }
    }
}
