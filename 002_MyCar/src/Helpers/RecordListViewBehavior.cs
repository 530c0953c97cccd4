using MyCar.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace MyCar.Helpers
{
	/// <summary>
	/// Opens a tapped record of a list for editing; the subclass fills its own view model and pushes its form.
	/// </summary>
	public abstract class RecordListViewBehavior : Behavior<SfListView>
	{
		protected SfListView listView;

		protected override void OnAttachedTo(SfListView bindable)
		{
			listView = bindable;
			listView.ItemTapped += OnItemTapped;
			base.OnAttachedTo(bindable);
		}

		void OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e) => Open(e.ItemData);

		/// <summary>
		/// The form shares the list's view model, so the record and the delete button set here are what the form shows.
		/// </summary>
		protected abstract void Open(object item);

		protected override void OnDetachingFrom(BindableObject bindable)
		{
			listView.ItemTapped -= OnItemTapped;
			(listView.BindingContext as ViewModelBase).IsEditOrAdd = false;
			base.OnDetachingFrom(bindable);
		}
	}
}
