/*
 * Holds the display data for one selectable module (its name, description, images, related plug-in
 * details and limited-free state) for WPF binding. Every setter goes through ObservableObject.Set,
 * which stores the value and raises PropertyChanged only when the new value differs from the old
 * one.
 */
using Zenvitor.ZalveTec.Models;
using GalaSoft.MvvmLight;
using System.Windows.Media;

namespace Zenvitor.ZalveTec
{
    public class ModuleChooseInfo : ObservableObject
    {
        private FrameType frameTypeTag;//布局反射使用

        public FrameType FrameTypeTag
        {
            get { return frameTypeTag; }
            set { Set(ref this.frameTypeTag, value); }
        }

        private string moduleName;//分享模块名称

        public string ModuleName
        {
            get { return moduleName; }
            set { Set(ref this.moduleName, value); }
        }

        private string moduleDescribe;//模块介绍

        public string ModuleDescribe
        {
            get { return moduleDescribe; }
            set { Set(ref this.moduleDescribe, value); }
        }

        private ImageSource moduleImage;//图标

        public ImageSource ModuleImage
        {
            get { return moduleImage; }
            set { Set(ref this.moduleImage, value); }
        }

        private ImageSource moduleBackground;//背景

        public ImageSource ModuleBackground
        {
            get { return moduleBackground; }
            set { Set(ref this.moduleBackground, value); }
        }

        /// <summary>
        /// Holds a reference to a PlugInfo object; replacing that object raises PropertyChanged,
        /// but changes made inside it do not raise it here.
        /// </summary>
        private PlugInfo plugInfoDetail;//相关的插件信息

        public PlugInfo PlugInfoDetail
        {
            get { return plugInfoDetail; }
            set { Set(ref this.plugInfoDetail, value); }
        }

        //是否限免
        private bool limitFreeEnable;

        public bool LimitFreeEnable
        {
            get { return limitFreeEnable; }
            set { Set(ref this.limitFreeEnable, value); }
        }

        /// <summary>
        /// Stored and bound as a string, which nothing here parses or checks, and kept independent
        /// of LimitFreeEnable.
        /// </summary>
        private string limitFree;//限免多少

        public string LimitFree
        {
            get { return limitFree; }
            set { Set(ref limitFree, value); }
        }
    }
}
