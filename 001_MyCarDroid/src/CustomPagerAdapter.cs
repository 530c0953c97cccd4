/*
 * Supplies a three-page ViewPager with driving statistics for one EcoListObject. Page 0 holds
 * economy bars for acceleration, braking, driving above 120 km/h and wasted energy. Page 1 holds
 * safety bars for sharp corners, sudden braking and speeding. Page 2 holds route totals, a ring
 * graph and speeds. The constructor builds all three ScrollViews once and keeps them in fields, so
 * InstantiateItem only attaches an existing page and DestroyItem only detaches it. Assigning Stat
 * rewrites every bar value and caption through UpdateStats, which needs the page widgets to exist
 * already.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace MyCar.Droid
{
    public class CustomPagerAdapter : PagerAdapter
    {
        /// <summary>
        /// Used to build every child view and popup; ShowPopup casts it to MainActivity, so it must
        /// be that activity for the tooltip button to work.
        /// </summary>
        private readonly Context context;

        /// <summary>
        /// Backing field for Stat; it is written only through the property so the widgets are
        /// refreshed on each assignment.
        /// </summary>
        private EcoListObject _Stat;
        private EcoStat acceleratingStat;
        private EcoStat accIntensityStat;
        private EcoSimpleStat averageSpeed;
        private EcoStat brakingStat;
        /// <summary>
        /// Page views: EcoStat is page 0, SafeStat page 1 and Stats page 2, as chosen in
        /// InstantiateItem.
        /// </summary>
        private ScrollView EcoStat;
        private EcoStat exceedingStat;
        private EcoSimpleStat maxSpeed;
        private EcoStat overSpeedStat;
        private EcoSimpleStat routesAvgLen;
        private EcoSimpleStat routesCount;
        private EcoSimpleStat routesLen;
        private ScrollView SafeStat;
        private ScrollView Stats;
        private EcoRingGraph statsGraph;
        private EcoStat suddenlyBrakingStat;
        private EcoStat turnStat;

        /// <summary>
        /// The pages are built before Stat is assigned because the Stat setter calls UpdateStats,
        /// which writes into the widgets these builders create; in the other order those fields
        /// would still be null.
        /// </summary>
        public CustomPagerAdapter( Context ctx, EcoListObject obj ) {
            context = ctx;
            SafeStat = CreateSafeStats();
            EcoStat = CreateEcoStats();
            Stats = CreateStats();

            Stat = obj;
        }


        /// <summary>
        /// Fixed at three, matching the three cases in InstantiateItem.
        /// </summary>
        public override int Count => 3;


        /// <summary>
        /// Setting this refreshes all three pages at once; the setter has no null check, so the
        /// value must be non-null.
        /// </summary>
        public EcoListObject Stat {
            get { return _Stat; }
            set { _Stat = value ; UpdateStats(); }

        }

        /// <summary>
        /// Builds page 0: a full-size ScrollView wrapping a vertical LinearLayout of four EcoStat
        /// rows. The captions are placeholders until UpdateStats fills them. Green backgrounds on
        /// the first and third rows give alternating stripes.
        /// </summary>
        private ScrollView CreateEcoStats()
        {
            ScrollView layout = new ScrollView(context);
            ((FrameLayout)layout).LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);

            LinearLayout ll = new LinearLayout(context);
            ll.Orientation = Orientation.Vertical;
            ll.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

            acceleratingStat = new EcoStat(context, "Natężenie przyśpieszeń", "Średnia wartość -" );
            acceleratingStat.SetBackgroundResource(Resource.Color.green_bg);
            // Each row passes itself as the popup anchor. The bool asks for the arrow on top for
            // the upper rows and at the bottom for the lower ones. Only rows with non-empty text
            // really open a popup, since ShowPopup returns early on empty text.
            acceleratingStat.Click += (IntentSender, e) => { ShowPopup(acceleratingStat, true, "", FragmentEcoStatInfo.StatType.SpeedofAcceleration); };
            brakingStat = new EcoStat(context, "Natężenie hamowań", "Średnia wartość -" );
            brakingStat.Click += (IntentSender, e) => { ShowPopup(brakingStat, true, "", FragmentEcoStatInfo.StatType.SpeedOfBraking); };
            overSpeedStat = new EcoStat(context, "Jazda z prędkością powyżej 120km/h", "- km / 100km");
            overSpeedStat.Click += (IntentSender, e) => { ShowPopup(overSpeedStat, false, "", FragmentEcoStatInfo.StatType.Overspeed120); };
            overSpeedStat.SetBackgroundResource(Resource.Color.green_bg);
            accIntensityStat = new EcoStat(context, "Zbędne przyśpieszenia i hamowania", "ilość energii -  / 1 km");
            accIntensityStat.Click += (IntentSender, e) => { ShowPopup(accIntensityStat, false, "Ilość energii zużyta na zb?dne przyśpieszenia i hamowania", FragmentEcoStatInfo.StatType.EnergyUsed); };

            ll.AddView(acceleratingStat);
            ll.AddView(brakingStat);
            ll.AddView(overSpeedStat);
            ll.AddView(accIntensityStat);

            layout.AddView(ll);
            return layout;
        }

        /// <summary>
        /// Builds page 1 the same way with three safety rows; of these, only the sharp-corner row
        /// carries tooltip text.
        /// </summary>
        private ScrollView CreateSafeStats()
        {
            ScrollView layout = new ScrollView(context);
            ((FrameLayout)layout).LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);

            LinearLayout ll = new LinearLayout(context);
            ll.Orientation = Orientation.Vertical;
            ll.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

            turnStat = new EcoStat(context, "Ostre zakręty", "- sytuacji / 100 km" );
            turnStat.SetBackgroundResource(Resource.Color.green_bg);
            turnStat.Click += (IntentSender, e) => { ShowPopup(turnStat, true, "Zbyt duże prędkości pokonywania zakręty", FragmentEcoStatInfo.StatType.SharpCorners); };
            suddenlyBrakingStat = new EcoStat(context, "Nagłe hamowania", "- sytuacji / 100 km");
            suddenlyBrakingStat.Click += (IntentSender, e) => { ShowPopup(suddenlyBrakingStat, true, "", FragmentEcoStatInfo.StatType.SuddenBraking); };
            exceedingStat = new EcoStat(context, "Przekroczenia dozwolonej prędkości powyżej 50 km/h", "- sytuacji / 100 km");
            exceedingStat.Click += (IntentSender, e) => { ShowPopup(exceedingStat, false, "", FragmentEcoStatInfo.StatType.Overspeed50); };
            exceedingStat.SetBackgroundResource(Resource.Color.green_bg);

            ll.AddView(turnStat);
            ll.AddView(suddenlyBrakingStat);
            ll.AddView(exceedingStat);

            layout.AddView(ll);
            return layout;
        }

        /// <summary>
        /// Builds page 2 with five value rows and a ring graph. The graph starts at 100/0/0, the
        /// same split UpdateStats produces when there are no routes.
        /// </summary>
        private ScrollView CreateStats()
        {
            ScrollView layout = new ScrollView(context);
            ((FrameLayout)layout).LayoutParameters = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);
            
            LinearLayout ll = new LinearLayout(context);
            ll.Orientation = Orientation.Vertical;
            ll.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

            routesLen = new EcoSimpleStat(context, "Długość tras");
            routesLen.SetBackgroundResource(Resource.Color.green_bg);
            routesCount = new EcoSimpleStat(context, "Ilość tras");
            routesAvgLen = new EcoSimpleStat(context, "Średnia długość trasy");
            routesAvgLen.SetBackgroundResource(Resource.Color.green_bg);
            statsGraph = new EcoRingGraph(context, "Statystyki długości tras");
            statsGraph.SetValues(100, 0, 0);

            averageSpeed = new EcoSimpleStat(context, "Średnia prędkość");
            averageSpeed.SetBackgroundResource(Resource.Color.green_bg);
            maxSpeed = new EcoSimpleStat(context, "Maksymalna prędkość");

            ll.AddView(routesLen);
            ll.AddView(routesCount);
            ll.AddView(routesAvgLen);
            ll.AddView(statsGraph);
            ll.AddView(averageSpeed);
            ll.AddView(maxSpeed);

            layout.AddView(ll);
            return layout;
        }

        /// <summary>
        /// Returns without showing anything when text is null or empty. Otherwise the tooltip is
        /// the screen width less 20 pixels wide and one fifth of the screen width tall.
        /// </summary>
        private void ShowPopup( Android.Views.View view, bool arrowTop, string text, FragmentEcoStatInfo.StatType type )
        {
            if ( string.IsNullOrEmpty( text ) )
                return;

            EcoToolTip t = new EcoToolTip( context, arrowTop, text ); 
            PopupWindow poop = new PopupWindow(t, DisplayDimens.ScreenWidth - 20, DisplayDimens.ScreenWidth / 5 );

            // OK swaps the current fragment for the detail screen of the given stat type, then
            // closes the popup.
            t.BtnOkClick += (sender, e) => {
                ((MainActivity)context).ReplaceFragment( new FragmentEcoStatInfo() { Type = type }, true, false );
                poop.Dismiss(); }; 
            poop.SetBackgroundDrawable( context.Resources.GetDrawable(Resource.Drawable.bg) ); 
            // Together with the background drawable set above, this lets the popup react to
            // touches outside its window.
            poop.OutsideTouchable = true; 
            // With the arrow on top, the popup is shifted 10 px right and 10 px up from the
            // anchor's bottom edge. Otherwise it is lifted by twice the energy row's height less
            // 10; a 100 px row gives a y offset of -190.
            poop.ShowAsDropDown(view, 10, (arrowTop ? -10 : -accIntensityStat.Height * 2 + 10 ));
        }

        /// <summary>
        /// Copies the current Stat into every widget. Bar values are ratings rounded half up by
        /// adding 0.5 and truncating, so 72.5 becomes 73 and 72.4 becomes 72.
        /// </summary>
        private void UpdateStats()
        {
            acceleratingStat.BarValue = (int)( Stat.AvgAccelerationRating1 + 0.5);
            // A source value of -1 or less means no data. The number is then left out but the unit
            // stays, giving "Średnia wartość -  [g]". Otherwise it is printed with three decimals,
            // so 0.12345 shows as 0.123.
            acceleratingStat.SubTitle = "Średnia wartość - " + (Stat.Source.AvgAcceleration > -1 ? Stat.Source.AvgAcceleration.ToString("F3") : "") + " [g]";
            brakingStat.BarValue = (int)(Stat.AvgDecelerationRating1 + 0.5);
            brakingStat.SubTitle = "Średnia wartość - " + (Stat.Source.AvgDeceleration > -1 ? Stat.Source.AvgDeceleration.ToString("F3") : "") + " [g]";
            overSpeedStat.BarValue = (int)(Stat.OverSpeedLenRating1 + 0.5);
            overSpeedStat.SubTitle = "dystans - " + (Stat.Source.OverSpeedLen > -1 ? Stat.Source.OverSpeedLen.ToString("F1") : "") + " km / 100km";
            accIntensityStat.BarValue = (int)(Stat.AccIntensitySumRating1 + 0.5);
            accIntensityStat.SubTitle = "Ilość energii - " + (Stat.Source.AccIntensitySum > -1 ? Stat.Source.AccIntensitySum.ToString("F0") : "") + " / 1km";

            turnStat.BarValue = (int)(Stat.TurnsRating + 0.5);
            // A null count is treated like -1, and both show "-" in place of a number; a valid
            // count such as 3.24 prints as "3.2 sytuacji / 100 km".
            turnStat.SubTitle = ((Stat.TurnsCnt100km ?? -1) > -1 ? ((Stat.TurnsCnt100km ?? 0).ToString("F1")) : "-") + " sytuacji / 100 km";

            suddenlyBrakingStat.BarValue = (int)(Stat.BrakingRating + 0.5);
            suddenlyBrakingStat.SubTitle = ((Stat.BrakingCnt100km ?? -1) > -1 ? ((Stat.BrakingCnt100km ?? 0).ToString("F1")) : "-") + " sytuacji / 100 km";

            exceedingStat.BarValue = (int)(Stat.SpeedLimitRating + 0.5);
            exceedingStat.SubTitle = ((Stat.SpeedLimitCnt100km ?? -1) > -1 ? ((Stat.SpeedLimitCnt100km ?? 0).ToString("F1")) : "-") + " sytuacji / 100 km";


            // Total length is printed without decimals, and a length of zero or less is shown as
            // 0.
            routesLen.Value = (Stat.Source.RoutesLen > 0 ? Stat.Source.RoutesLen.ToString("F0") : "0") + " km";
            routesCount.Value = Stat.Source.RoutesCount.ToString();
            // Guarded against zero routes and zero length; 240 km over 4 routes shows "60 km".
            routesAvgLen.Value = ( (Stat.Source.RoutesCount ) > 0 ? ( Stat.Source.RoutesLen > 0 ? (Stat.Source.RoutesLen / Stat.Source.RoutesCount).ToString("F0") : "0") : "0") + " km";
            
            // RoutesTime is divided by 3600 to get hours, so the average speed is length per hour;
            // 7200 and 150 km give 75 km/h.
            double hour = Stat.Source.RoutesTime / 60 / 60;
            averageSpeed.Value = (Stat.Source.RoutesLen > 0 ? (Stat.Source.RoutesLen / hour).ToString("F0") : "0") + " km/h";
            maxSpeed.Value = Stat.Source.MaxSpeed.ToString("F0") + " km/h";

            // Each share is the percentage of routes in one length band, truncated to an int;
            // every band is 0 when there are no routes.
            int p1 = ( Stat.RoutesCount > 0 ? (int)( (double )Stat.RoutesLenTo10Cnt / (double)Stat.RoutesCount * 100 ) : 0 );
            int p2 = (Stat.RoutesCount > 0 ? (int)((double)Stat.RoutesLenTo100Cnt / (double)Stat.RoutesCount * 100 ) : 0 );
            int p3 = (Stat.RoutesCount > 0 ? (int)((double)Stat.RoutesLenOver100Cnt / (double)Stat.RoutesCount * 100) : 0 );
            // Truncation can leave the sum short of 100. The remainder goes to the first non-zero
            // band, or to p1 when all are zero. One route in each band gives 33/33/33, so lastDiff
            // is 1 and p1 becomes 34. No routes give 100/0/0.
            int lastDiff = 100 - ( p1 + p2 + p3 );
            if (lastDiff != 0){
                if (p1 > 0)
                    p1 += lastDiff;
                else if (p2 > 0)
                    p2 += lastDiff;
                else if (p3 > 0)
                    p3 += lastDiff;
                else
                    p1 += lastDiff;
            }

            statsGraph.SetValues(p1,p2,p3);
        }

        /// <summary>
        /// Only detaches the page; the view stays in its field and is added again by
        /// InstantiateItem.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
        {
                container.RemoveView((ViewGroup)objectValue);
            
        }

        /// <summary>
        /// Returns the stored page view itself as the page key, which is why IsViewFromObject can
        /// compare by reference.
        /// </summary>
        public override Java.Lang.Object InstantiateItem( ViewGroup container, int position )
        {
            Android.Views.View v = null;
            switch(position){
                case 0:
                    v = EcoStat;
                    break;
                case 1:
                    v = SafeStat;
                    break;
                case 2:
                    v = Stats;
                    break;
                default:
                    break;
            }

            container.AddView(v);
            return v;
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object)
        {
            return view == @object;
        }
    }
}
