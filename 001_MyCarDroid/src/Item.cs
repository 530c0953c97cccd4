/*
 * Item holds one menu tile for the drag-and-drop grid. It carries a resource id that the adapter
 * uses as the view id and fragment key, a numeric id written to the saved icon order, string and
 * drawable resource ids, and an availability flag.
 */
using Android.Widget;
using Java.Lang;
using Android.Graphics.Drawables;

namespace MyCar.Droid {
	public class Item : Java.Lang.Object
	{
		private int id;
		private int resID;
		private int name;
		private int drawable;
	    private bool IsAvailable = true;

		/// <summary>
		/// The first argument is the resource id and the second the numeric id. For example, new
		/// Item(Resource.Id.fragment_help, 8, ...) stores resID fragment_help and id 8.
		/// </summary>
		public Item(int res, int id, int name, int drawable, bool isAvailable)
		{
		    this.resID = res;
			this.id = id;
			this.name = name;
			this.drawable = drawable;
	        this.IsAvailable = isAvailable;
		}

	    public bool isIsAvailable()
	    {
	        return this.IsAvailable;
	    }

	    public void SetIsAvailable(bool isAvailable)
	    {
	        this.IsAvailable = isAvailable;
	    }

	    public int GetId()
	    {
	        return this.id;
	    }

	    public void SetId(int id)
	    {
	        this.id = id;
	    }

	    public int GetName()
	    {
	        return this.name;
	    }

	    public void SetName(int name)
	    {
	        this.name = name;
	    }

	    public int GetDrawable()
	    {
	        return this.drawable;
	    }

	    public void SetDrawable(int drawable)
	    {
	        this.drawable = drawable;
	    }


	    public int GetResId() {
			return this.resID;
		}
	}
}
