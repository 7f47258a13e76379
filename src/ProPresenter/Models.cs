using System.Collections.Generic;
using System.Drawing;

namespace ProPresenter
{
    // A design; layout.xml is this class through XmlSerializer.
    public class InteractiveDesign
    {
        public string Title { get; set; }
        public string BaseDirectory { get; set; }
        public string Layout { get; set; }
        public BasePhotograph BasePhotograph { get; set; } = new BasePhotograph();
        public string[] Files { get; set; }
        public List<DesignItem> Items { get; set; }
    }

    public class BasePhotograph
    {
        // File name of the background, relative to the design folder.
        public string Image { get; set; } = "Layer1.png";
    }

    // One object placed in a design. The flags are floats (0 off, 1 on) as the layout stores them.
    public class DesignItem
    {
        public string Name { get; set; }
        public string Common { get; set; }
        public string Botanical { get; set; }
        public string Spanish { get; set; }
        public string Type { get; set; }
        public string ImageDirectory { get; set; }
        // Relative to ImageDirectory, e.g. "Trees/oak.png".
        public string ImageFileName { get; set; }
        public float ObjectID { get; set; }
        public int PictureIndex { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public SizeF Size { get; set; }
        public PointF Position { get; set; }
        // Degrees; -1 marks a mirrored object.
        public float Angle { get; set; }
        // 1 when flipped.
        public float Var1 { get; set; }
        // "F" when the bitmap is already mirrored, "R" after a reset.
        public string Var2 { get; set; }
        public float IsHidden { get; set; }
        public float IsLocked { get; set; }
        public float IsPattern { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    // A gallery entry.
    public class Product
    {
        public string Name { get; set; }
        public string Botanical { get; set; }
        public string Category { get; set; }
        public string ImageDirectory { get; set; }
        public string ImageFileName { get; set; }
        public Android.Graphics.Bitmap Image { get; set; }
        public bool IsPattern { get; set; }
        public bool IsVisible { get; set; }
        public bool IsFavorite { get; set; }
    }

    // An object of the image library (object database).
    public class LandscapeObject
    {
        public int ObjectID { get; set; }
        public int PictureID { get; set; }
        public string Name { get; set; }
        public string Botanical { get; set; }
        public string RemoteImageUrl { get; set; }
        public string ThumbnailUrl { get; set; }
    }

    public class LandscapeCategory
    {
        public int Id { get; set; }
        public string CategoryName { get; set; }
    }

    public class LandscapeSubCategory
    {
        public int CategoryId { get; set; }
        public int SubCategoryId { get; set; }
        public string SubCategoryName { get; set; }
        public int Count { get; set; }
    }

    // A row of the image library: a subcategory, and the objects shown for it in the grid.
    public class HttpCategories
    {
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public int ObjectCount { get; set; }
        public int CategoryID { get; set; }
        public int SubcategoryID { get; set; }
        public List<LandscapeObject> SubCategoryList { get; set; }
    }

    public class ObjectsInfoItem
    {
        public string Category { get; set; }
        public string Subcategory { get; set; }
        public string Zone { get; set; }
        public string Color { get; set; }
        public string Soil { get; set; }
        public string Description { get; set; }
        public string ImageContributor { get; set; }
    }

    // The home screen's model; it carries no data.
    public class HomeInfo
    {
    }

    // The saved designs: per .plcd, Title is the file name without extension and BaseDirectory
    // the full path of the .plcd file.
    public class InteractiveDesignList : List<InteractiveDesign>
    {
    }

    public class PresentationList : List<PresentationItem>
    {
    }

    public class PresentationItem
    {
        public string PresentationName { get; set; }
        public string FullFileName { get; set; }
        public PresentionType TypeOfPresentation { get; set; }
    }

    public enum PresentionType
    {
        mp4movie,
        pdf
    }

    // Named by an alias in the editor; nothing reads it.
    public class Font
    {
    }
}

namespace ProLandscapeHome
{
    // The tool menu's actions; the values are the menu's switch cases.
    public enum ActionType
    {
        MoveForward = 0,
        MoveBackward = 1,
        Duplicate = 2,
        UsePattern = 3,
        Delete = 4,
        HorizontalFlip = 11,
        Rotate = 12
    }
}
