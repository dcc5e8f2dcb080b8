// Generated, not written by hand. Debian's aapt (1:10.0.0+r36) made R.java from Resources/ and
// AndroidManifest.xml:
//   aapt package -f -m -J gen -M AndroidManifest.xml -S Resources -I /usr/share/android-framework-res/framework-res.apk
// with -S given a copy of Resources/ whose file names are lower-cased, as Xamarin.Android's build does before aapt;
// a file-based field keeps its file's own case (F_575.png -> Drawable.F_575), as Xamarin.Android's designer does,
// since Forms finds a drawable by that exact field name. values/public.xml holds the ids that existed before the
// placeholder drawables came. Each R.<type> class became Resource.<Type> as Xamarin.Android names them
// (anim -> Animation), and each "public static final int name=0x7f...;" a decimal "public const int". Make it
// again when a resource changes.
namespace BelroFen.Droid
{
    public partial class Resource
    {
        public partial class Animation
        {
            public const int enter = 2130968576;
            public const int exit = 2130968577;
        }

        public partial class Drawable
        {
            public const int B_D_570 = 2130837506;
            public const int B_D_571 = 2130837507;
            public const int B_D_572 = 2130837508;
            public const int B_D_573 = 2130837509;
            public const int B_D_574 = 2130837510;
            public const int B_D_575 = 2130837511;
            public const int B_D_576 = 2130837512;
            public const int B_D_577 = 2130837513;
            public const int B_D_578 = 2130837514;
            public const int B_D_579 = 2130837515;
            public const int B_D_580 = 2130837516;
            public const int B_D_581 = 2130837517;
            public const int B_D_582 = 2130837518;
            public const int B_D_583 = 2130837519;
            public const int B_D_584 = 2130837520;
            public const int B_D_585 = 2130837521;
            public const int B_D_586 = 2130837522;
            public const int B_D_587 = 2130837523;
            public const int B_D_588 = 2130837524;
            public const int B_D_589 = 2130837525;
            public const int B_D_590 = 2130837526;
            public const int B_D_591 = 2130837527;
            public const int B_D_592 = 2130837528;
            public const int B_D_593 = 2130837529;
            public const int B_D_594 = 2130837530;
            public const int B_D_595 = 2130837531;
            public const int B_D_596 = 2130837532;
            public const int B_D_597 = 2130837533;
            public const int B_D_598 = 2130837534;
            public const int B_D_599 = 2130837535;
            public const int B_D_600 = 2130837536;
            public const int B_D_601 = 2130837537;
            public const int B_F_570 = 2130837538;
            public const int B_F_571 = 2130837539;
            public const int B_F_572 = 2130837540;
            public const int B_F_573 = 2130837541;
            public const int B_F_574 = 2130837542;
            public const int B_F_575 = 2130837543;
            public const int B_F_576 = 2130837544;
            public const int B_F_577 = 2130837545;
            public const int B_F_578 = 2130837546;
            public const int B_F_579 = 2130837547;
            public const int B_F_580 = 2130837548;
            public const int B_F_581 = 2130837549;
            public const int B_F_582 = 2130837550;
            public const int B_F_583 = 2130837551;
            public const int B_F_584 = 2130837552;
            public const int B_F_585 = 2130837553;
            public const int B_F_586 = 2130837554;
            public const int B_F_587 = 2130837555;
            public const int B_F_588 = 2130837556;
            public const int B_F_589 = 2130837557;
            public const int B_F_590 = 2130837558;
            public const int B_F_591 = 2130837559;
            public const int B_F_592 = 2130837560;
            public const int B_F_593 = 2130837561;
            public const int B_F_594 = 2130837562;
            public const int B_F_595 = 2130837563;
            public const int B_F_596 = 2130837564;
            public const int B_F_597 = 2130837565;
            public const int B_F_598 = 2130837566;
            public const int B_F_599 = 2130837567;
            public const int B_F_600 = 2130837568;
            public const int B_F_601 = 2130837569;
            public const int bidi = 2130837570;
            public const int border_entry = 2130837504;
            public const int D_570 = 2130837571;
            public const int D_571 = 2130837572;
            public const int D_572 = 2130837573;
            public const int D_573 = 2130837574;
            public const int D_574 = 2130837575;
            public const int D_575 = 2130837576;
            public const int D_576 = 2130837577;
            public const int D_577 = 2130837578;
            public const int D_578 = 2130837579;
            public const int D_579 = 2130837580;
            public const int D_580 = 2130837581;
            public const int D_581 = 2130837582;
            public const int D_582 = 2130837583;
            public const int D_583 = 2130837584;
            public const int D_584 = 2130837585;
            public const int D_585 = 2130837586;
            public const int D_586 = 2130837587;
            public const int D_587 = 2130837588;
            public const int D_588 = 2130837589;
            public const int D_589 = 2130837590;
            public const int D_590 = 2130837591;
            public const int D_591 = 2130837592;
            public const int D_592 = 2130837593;
            public const int D_593 = 2130837594;
            public const int D_594 = 2130837595;
            public const int D_595 = 2130837596;
            public const int D_596 = 2130837597;
            public const int D_597 = 2130837598;
            public const int D_598 = 2130837599;
            public const int D_599 = 2130837600;
            public const int D_600 = 2130837601;
            public const int D_601 = 2130837602;
            public const int explorar = 2130837603;
            public const int explorarGrande = 2130837604;
            public const int F_570 = 2130837605;
            public const int F_571 = 2130837606;
            public const int F_572 = 2130837607;
            public const int F_573 = 2130837608;
            public const int F_574 = 2130837609;
            public const int F_575 = 2130837610;
            public const int F_576 = 2130837611;
            public const int F_577 = 2130837612;
            public const int F_578 = 2130837613;
            public const int F_579 = 2130837614;
            public const int F_580 = 2130837615;
            public const int F_581 = 2130837616;
            public const int F_582 = 2130837617;
            public const int F_583 = 2130837618;
            public const int F_584 = 2130837619;
            public const int F_585 = 2130837620;
            public const int F_586 = 2130837621;
            public const int F_587 = 2130837622;
            public const int F_588 = 2130837623;
            public const int F_589 = 2130837624;
            public const int F_590 = 2130837625;
            public const int F_591 = 2130837626;
            public const int F_592 = 2130837627;
            public const int F_593 = 2130837628;
            public const int F_594 = 2130837629;
            public const int F_595 = 2130837630;
            public const int F_596 = 2130837631;
            public const int F_597 = 2130837632;
            public const int F_598 = 2130837633;
            public const int F_599 = 2130837634;
            public const int F_600 = 2130837635;
            public const int F_601 = 2130837636;
            public const int favoritos = 2130837637;
            public const int favoritosNoFound = 2130837638;
            public const int graph_blanco = 2130837639;
            public const int home = 2130837640;
            public const int ic_add = 2130837641;
            public const int ic_ajustes_red_24dp = 2130837642;
            public const int ic_alarmToolbar = 2130837643;
            public const int ic_arrow_downward = 2130837644;
            public const int ic_arrow_upward = 2130837645;
            public const int ic_date_range_white = 2130837646;
            public const int ic_details = 2130837647;
            public const int ic_entregado_red_24dp = 2130837648;
            public const int ic_error_outline_white_24dp = 2130837649;
            public const int ic_explorar_red_24dp = 2130837650;
            public const int ic_filter_white_24dp = 2130837651;
            public const int ic_logout = 2130837652;
            public const int ic_minus = 2130837653;
            public const int ic_notificacion_red_24dp = 2130837654;
            public const int ic_pause = 2130837655;
            public const int ic_pencil = 2130837656;
            public const int ic_play = 2130837657;
            public const int ic_readAction = 2130837658;
            public const int ic_recognize_action = 2130837659;
            public const int ic_recognized_action = 2130837660;
            public const int ic_reconocer_white_24dp = 2130837661;
            public const int ic_reconocido_red_24dp = 2130837662;
            public const int ic_reconocido_white_24dp = 2130837663;
            public const int ic_save = 2130837664;
            public const int ic_siguiente_red_24dp = 2130837665;
            public const int ic_usuario_red_24dp = 2130837666;
            public const int ic_visto_red_24dp = 2130837667;
            public const int icon_error = 2130837668;
            public const int icon_information = 2130837669;
            public const int icon_success = 2130837670;
            public const int inbox_icon = 2130837505;
            public const int lupa_color = 2130837671;
            public const int lupaG = 2130837672;
            public const int modoLista = 2130837673;
            public const int modoThumbnail = 2130837674;
            public const int notificacion = 2130837675;
            public const int recientes = 2130837676;
            public const int shortcut = 2130837677;
            public const int st1 = 2130837678;
            public const int st10 = 2130837679;
            public const int st11 = 2130837680;
            public const int st12 = 2130837681;
            public const int st13 = 2130837682;
            public const int st14 = 2130837683;
            public const int st15 = 2130837684;
            public const int st16 = 2130837685;
            public const int st17 = 2130837686;
            public const int st18 = 2130837687;
            public const int st19 = 2130837688;
            public const int st2 = 2130837689;
            public const int st20 = 2130837690;
            public const int st3 = 2130837691;
            public const int st4 = 2130837692;
            public const int st5 = 2130837693;
            public const int st6 = 2130837694;
            public const int st7 = 2130837695;
            public const int st8 = 2130837696;
            public const int st9 = 2130837697;
            public const int upgrade = 2130837698;
        }

        public partial class Layout
        {
            public const int toolbar = 2130903040;
        }

        public partial class Style
        {
            public const int BelroFenTheme = 2131034112;
            public const int BelroFenTheme_Splash = 2131034113;
        }
    }
}
