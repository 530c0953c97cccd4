// Namespaces that files import but that hold no type of their own.
namespace MyCar.Classes { }
namespace MyCar.Fragments { }
namespace MyCar.Shared.Extensions { }
namespace MyCar.Shared.Interfaces { }
namespace MyCar.Droid.Adapters { }
namespace MyCar.Droid.Dialogs { }
namespace MyCar.Droid.Extensions { }
namespace MyCar.Droid.Helper { }
namespace MyCar.Droid.Helpers { }
namespace MyCar.Droid.Utilities { }
