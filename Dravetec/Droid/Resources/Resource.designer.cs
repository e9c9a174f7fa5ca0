// The ids that aapt gives these resources (aapt package -m over Resources/, package com.dravetec.connect).
namespace Dravetec.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int about_white = 0x7f020000;
            public const int background = 0x7f020001;
            public const int find_white = 0x7f020002;
            public const int find_white_24 = 0x7f020003;
            public const int icon = 0x7f020004;
            public const int Listening_26 = 0x7f020005;
            public const int logo = 0x7f020006;
        }

        public partial class Id
        {
            public const int sliding_tabs = 0x7f050000;
            public const int toolbar = 0x7f050001;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Style
        {
            public const int MyTheme = 0x7f040000;
        }
    }
}
