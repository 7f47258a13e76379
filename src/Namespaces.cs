// Namespaces the first commit's files import but nothing else fills; a using needs one type in each.
namespace TelnoBex.Services { internal static class NamespaceMarker { } }
namespace TelnoBex.Helpers { internal static class NamespaceMarker { } }
namespace TelnoBex.Drawer { internal static class NamespaceMarker { } }
namespace ProPresenter.Utility { internal static class NamespaceMarker { } }
namespace ProPresenter.Utilities { internal static class NamespaceMarker { } }
namespace ProPresenter.Resources { internal static class NamespaceMarker { } }
namespace ProPlants { internal static class NamespaceMarker { } }
namespace ProFXControl { internal static class NamespaceMarker { } }
namespace VideoCapture { internal static class NamespaceMarker { } }
