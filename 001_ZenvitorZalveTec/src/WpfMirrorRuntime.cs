/*
 * Provides the two IResTable image sets that ResMgr chooses between. The large set returns the _2x
 * icon resources and is used when DpiHelper.Scaled is true, and the normal set returns the
 * standard resources.
 */
namespace Zenvitor.ZalveTec
{
    internal class LargeCustomResTable : IResTable
    {
        /// <summary>
        /// Each property returns a fixed resource property; this class stores no image itself.
        /// </summary>
        public System.Drawing.Image Excel
        {
            get { return  Resources.ResourcePng.excel_2x; }
        }

        public System.Drawing.Image Pdf
        {
            get { return  Resources.ResourcePng.pdf_2x; }
        }

        public System.Drawing.Image PPT
        {
            get { return  Resources.ResourcePng.ppt_2x; }
        }

        public System.Drawing.Image Text
        {
            get { return  Resources.ResourcePng.text_2x; }
        }

        public System.Drawing.Image Word
        {
            get { return  Resources.ResourcePng.word_2x; }
        }

        /// <summary>
        /// Logo has no _2x variant, so both tables return the same logo resource.
        /// </summary>
        public System.Drawing.Image Logo
        {
            get { return Resources.ResourcePng.logo; }
        }
    }

    /// <summary>
    /// 小号资源表
    /// </summary>
    internal class NormalCustomResTable : IResTable
    {
        /// <summary>
        /// Has the same members as LargeCustomResTable, mapped to the resources without the _2x
        /// suffix.
        /// </summary>
        public System.Drawing.Image Excel
        {
            get { return Resources.ResourcePng.excel; }
        }

        public System.Drawing.Image Pdf
        {
            get { return Resources.ResourcePng.pdf; }
        }

        public System.Drawing.Image PPT
        {
            get { return Resources.ResourcePng.ppt; }
        }

        public System.Drawing.Image Text
        {
            get { return Resources.ResourcePng.text; }
        }

        public System.Drawing.Image Word
        {
            get { return Resources.ResourcePng.word; }
        }

        public System.Drawing.Image Logo
        {
            get { return Resources.ResourcePng.logo; }
        }
    }
}
