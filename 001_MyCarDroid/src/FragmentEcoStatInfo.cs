/*
 * Shows an explanation page for one eco-driving statistic: a title, a unit line and an HTML
 * description in a WebView. The caller sets Type before the view is created. GetTitleAndDesc maps
 * Type to the title and unit strings, and GetDesc wraps the matching description body in an HTML
 * document with a shared style header. The view is built once and kept in fragment, so later
 * OnCreateView calls return the same instance with the text computed the first time.
 */
using Android.Views;
using Android.Widget;
namespace MyCar.Droid
{
	/// <summary>
	/// Only SharpCorners and EnergyUsed get a non-empty description body; the other types show just
	/// the title and unit.
	/// </summary>
	class FragmentEcoStatInfo : BaseFragment
	{
		#region main
		/// <summary>
		/// Each value selects one case in both switches below.
		/// </summary>
		public enum StatType
		{
			SharpCorners, SuddenBraking, Overspeed50, SpeedofAcceleration, SpeedOfBraking, Overspeed120, EnergyUsed
		}
		/// <summary>
		/// Starts null and is set to the title when the view is first built.
		/// </summary>
		public override string Name { get; set; }

		/// <summary>
		/// Cached root view; its presence stops a second inflate and a second set of click
		/// handlers.
		/// </summary>
		private ViewGroup fragment;

		/// <summary>
		/// Public field read once, in OnCreateView; left unset it is SharpCorners, the enum's first
		/// value.
		/// </summary>
		public StatType Type;

		public FragmentEcoStatInfo() : base()
		{
		}
        #endregion

        #region UI
        /// <summary>
        /// Returns the style header, the body for the given type and the closing tags. Types with
        /// an empty body yield a document whose body is empty, while a value outside the enum
        /// returns an empty string with no wrapper.
        /// </summary>
        private string GetDesc(StatType type)
        {
			// Inside a verbatim string, doubled quotes stand for one quote character, keeping the
			// attribute quoting valid.
			string html = @"<html><head><style type=""text/css""> body {font-family: '-apple-system','HelveticaNeue'; font-size: 14px;} h3 { font-size: 16px; }</style></head><body>";
			switch(type)
			{
					case StatType.SharpCorners:
					// HTML entities such as &oacute; and &nbsp; in this body are resolved when the
					// WebView renders it.
					html+=@"<p><strong>Opis Og&oacute;lny:</strong></p>
<p>Parametr ten odnosi się do niebezpiecznych sytuacji na zakrętach. Za każdym razem gdy przeciążenie na zakręcie osiągnie wartość siły powodującej utratę przyczepności system zapisze tą sytuację. System wskazuje średnią ilość sytuacji przypadających na każde 100 km, np.: 11,8, przetwarza dostępne statystyki i przydziela punkty od 0 do 100 - parametr po prawej stronie wiersza. Im więcej niebezpiecznych sytuacji tym mniej punkt&oacute;w dla kierującego pojazdem.&nbsp;&nbsp;</p>
<p><strong>Interpretacja wynik&oacute;w:</strong></p>
<p>Ocena zakresu punktacji dla poszczeg&oacute;lnych parametr&oacute;w:</p>
<p>80 do 100 pkt - dobrze<strong>, <span style=""color: #2ea600;"">kolor zielony</span></strong></p>
<p>60&nbsp; do 79 pkt - akceptowalnie<strong>, <span style=""color: #ffc800;"">kolor pomarańczowy</span></strong></p>
<p>0 do 59 pkt&nbsp; - źle, należy zwr&oacute;cić uwagę, <span style=""color: #ff0000;""><strong>kolor czerwony</strong></span></p>
<p>&nbsp;</p>
<p><strong>Zasada wyliczania wskaźnika: 11,8 sytuacji / 100km</strong></p>
<p>Wskaźnik ten jest analogiczny do średniego spalania paliwa wyrażonego np. 6,8 Litra / 100 km .&nbsp; Tylko zamiast ilości litr&oacute;w jest ilość niebezpiecznych sytuacji. Sumujemy ilość niebezpiecznych sytuacji z danego okresu czasu i dzielimy je przez ilość przejechanych kilometr&oacute;w. Dzięki temu możemy wszystkich ocenić tą samą miarą nie zależnie od ilości przejechanych km.</p>
<p><strong>Zasada wyliczania punktacji po prawej stronie wiersza.</strong></p>
<p>Na podstawie przeprowadzonych test&oacute;w i badań wyliczyliśmy maksymalną ilość niebezpiecznych sytuacji na 100km, kt&oacute;ra wynosi 20. Zatem jeżeli kierowca nie powoduje żadnych niebezpieczeństw dostaje 100 punkt&oacute;w, a jeśli osiągnie średnio 20 i więcej sytuacji na każde przejechane 100 km wtedy dostaje zero punkt&oacute;w. Wartości pośrednie są proporcjonalne, czyli w przypadku wygenerowania 10 sytuacji / 100 km kierowca zostanie oceniony na 50 punkt&oacute;w.&nbsp;&nbsp;</p>
<p><strong>Jak jest wyliczana og&oacute;lna ocena bezpieczeństwa Safe.</strong></p>
<p>Punktacje ze wszystkich trzech kategorii są sumowane, uśredniane i w ten spos&oacute;b określamy og&oacute;lną ocenę bezpieczeństwa danego kierowcy. Zakres od 0 do 100 pkt.</p>";
					break;
					case StatType.SuddenBraking:
					// Appending an empty string leaves only the header, so this type's page body
					// is blank.
					html += @"";
					break;
					case StatType.Overspeed50:
					html+=@"";
					break;
					case StatType.SpeedofAcceleration:
					html+=@"";
					break;
					case StatType.SpeedOfBraking:
					html+=@"";
					break;
					case StatType.Overspeed120:
					html+=@"";
					break;
					case StatType.EnergyUsed:
					// Written in the same form as the SharpCorners body, with the same score bands
					// and colours at its end.
					html+=@"<p><strong>Opis og&oacute;lny</strong></p>
<p>Ilość zużytego paliwa jest silnie związana z ilością energii potrzebną do rozpędzenia pojazdu do danej prędkości. To jest energia kinetyczna. Urządzenie monitoruje i zlicza każdą zużytą energię na rozpędzanie pojazdu oraz straconą energię związaną ze strata energii kinetycznej podczas hamowania. Parametr ten określa średnie zużycie energii w wybranym okresie czasu. Jeśli samoch&oacute;d jedzie bardzo spokojnie z małą ilością przyspieszeń i hamowań wtedy ten parametr może spaść nawet do 2 000&nbsp; / 1km, a jeśli będziemy jechać skaranie dynamicznie wtedy osiągniemy nawet do 12000 / 1km. &nbsp;Og&oacute;lna ocena ekonomii jazdy składa się z czterech składowych, ale najważniejszy w niej udział stanowi właśnie ilość zużytej energii.</p>
<p><strong>Jak są wyliczane parametry</strong></p>
<p>Na podstawie wzoru do wyliczenia energii kinetycznej oraz na podstawie analizy zmian prędkości wyznaczamy wsp&oacute;łczynnik proporcjonalny do ilości energii kt&oacute;ra włożona w rozpędzanie pojazdu. Pod uwagę bierzemy wszystkie przyspieszenia i hamowania gdyż urządzenie rejestruje zmiany energii co 1 sekundę.&nbsp; Wykonaliśmy badania ilości zużytej energii na odcinku testowym w dw&oacute;ch wariantach:</p>
<ol>
<li>a) Płynne przyspieszenie do określonej prędkości, utrzymanie prędkości na stałym poziomie, płynne hamowanie - ilość zużytej energii wyniosła 2 500 / 1km.</li>
<li>b) Ciągłe przyspieszenia i hamowania - ilość zużytej energii wyniosła 11 500 / 1km.</li>
</ol>
<p>Na tej podstawie określiliśmy dwie skrajne wartości ilości energii oraz punktacji dla tego parametru:</p>
<p>- Minimalna ilość energii 2 000 wtedy kierowca dostanie 100 punkt&oacute;w</p>
<p>- Maksymalna ilość energii 12 000 wtedy kierowca dostanie 0 punkt&oacute;w</p>
<p>Wz&oacute;r na wyznaczenie punktacji działa proporcjonalnie w tym zakresie, czyli jeśli ilość zużytej energii wyniesie 7 000 wtedy kierowca zostanie oceniony na 50 punkt&oacute;w.</p>
<p><strong>Interpretacja wynik&oacute;w:</strong></p>
<p>Ocena zakresu punktacji dla poszczeg&oacute;lnych parametr&oacute;w:</p>
<p>80 do 100 pkt - dobrze<strong>, <span style=""color: #2ea600;"">kolor zielony</span></strong></p>
<p>60&nbsp; do 79 pkt - akceptowalnie<strong>, <span style=""color: #ffc800;"">kolor pomarańczowy</span></strong></p>
<p>0 do 59 pkt&nbsp; - źle, należy zwr&oacute;cić uwagę, <span style=""color: #ff0000;""><strong>kolor czerwony</strong></span></p>";
					break;
				default:
				// Skips the closing tags, so the caller gets an empty string rather than a
				// document.
				return "";
			}
			html+="</body></html>";
			return html;
		}

		/// <summary>
		/// The out values are set to empty first to satisfy definite assignment before the switch.
		/// This reads the Type field, whereas GetDesc takes the type as a parameter.
		/// </summary>
		private void GetTitleAndDesc(out string title, out string desc)
		{
			title="";
			desc="";
			switch(Type)
			{
					case StatType.SharpCorners:
					title="Ostre zakręty";
					desc="sytuacji / 100 km";
					break;
					case StatType.SuddenBraking:
					title="Nagłe hamowania";
					desc="sytuacji / 100 km";
					break;
					case StatType.Overspeed50:
					title="Przekroczenia dozwolonej prędkości powyżej 50km/h";
					desc="sytuacji / 100 km";
					break;
					case StatType.SpeedofAcceleration:
					title="Natężenie przyśpieszeń";
					// The average of these two types is in units of g.
					desc="Średnia wartość - [g]";
					break;
					case StatType.SpeedOfBraking:
					title="Natężenie hamowań";
					desc="Średnia wartość - [g]";
					break;
					case StatType.Overspeed120:
					title="Jazda z prędkością powyżej 120 km/h";
					// Distance driven above 120 km/h is shown per 100 km.
					desc="dystans - km/100km";
					break;
					case StatType.EnergyUsed:
					title="Zbędne przyśpieszenia i hamowania";
					desc="ilość energii - /1km";
					break;
				default:
					title="";
					desc="";
					break;
			}
		}

		/// <summary>
		/// Everything inside the null check runs once per instance, so a later change to Type does
		/// not update an existing view.
		/// </summary>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			if (fragment == null)
			{
				fragment = (ViewGroup)inflater.Inflate(Resource.Layout.FragmentEcoStatInfo, container, false);
				TextView tvTitle=fragment.FindViewById<TextView>(Resource.Id.tvEcoStatTitle);
				TextView tvDesc=fragment.FindViewById<TextView>(Resource.Id.tvEcoStatDesc);
				string Title="",Desc="";
				GetTitleAndDesc(out Title, out Desc);
				// A chained assignment stores the title in Name and shows it in the title view.
				tvTitle.Text=Name=Title;
				tvDesc.Text=Desc;
				View btnBack=fragment.FindViewById(Resource.Id.btnBack);
				btnBack.Click+=(sender, e) => {
					Activity.OnBackPressed();
				};
				Android.Webkit.WebView wvDetails=fragment.FindViewById<Android.Webkit.WebView>(Resource.Id.wvEcoStatDetails);
				var txt=GetDesc(Type);
				// Loaded with a base URL so the data is not parsed as a URL. The UTF-8 encoding is
				// needed for the Polish characters.
				wvDetails.LoadDataWithBaseURL(null, txt, "text/html", "UTF-8", null);
			}
			return fragment;
		}
		#endregion
		}
	}
