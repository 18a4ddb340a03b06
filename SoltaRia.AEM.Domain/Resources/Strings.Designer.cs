namespace SoltaRia.AEM.Resources
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Strings()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("SoltaRia.AEM.Resources.Strings", typeof(Strings).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to New book.
        /// </summary>
        public static string NewBook
        {
            get { return ResourceManager.GetString("NewBook", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to New author.
        /// </summary>
        public static string NewAuthor
        {
            get { return ResourceManager.GetString("NewAuthor", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to New genre.
        /// </summary>
        public static string NewGenre
        {
            get { return ResourceManager.GetString("NewGenre", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to New publisher.
        /// </summary>
        public static string NewPublisher
        {
            get { return ResourceManager.GetString("NewPublisher", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to New series.
        /// </summary>
        public static string NewSeries
        {
            get { return ResourceManager.GetString("NewSeries", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to New tag.
        /// </summary>
        public static string NewTag
        {
            get { return ResourceManager.GetString("NewTag", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The title is required..
        /// </summary>
        public static string TitleMandatory
        {
            get { return ResourceManager.GetString("TitleMandatory", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The author's name is required..
        /// </summary>
        public static string AuthorMandatory
        {
            get { return ResourceManager.GetString("AuthorMandatory", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The genre's name is required..
        /// </summary>
        public static string GenreMandatory
        {
            get { return ResourceManager.GetString("GenreMandatory", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The publisher's name is required..
        /// </summary>
        public static string PublisherMandatory
        {
            get { return ResourceManager.GetString("PublisherMandatory", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The series' name is required..
        /// </summary>
        public static string SeriesMandatory
        {
            get { return ResourceManager.GetString("SeriesMandatory", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The tag's name is required..
        /// </summary>
        public static string TagMandatory
        {
            get { return ResourceManager.GetString("TagMandatory", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field {0} must be at most {1} characters long..
        /// </summary>
        public static string FieldMaxLenght
        {
            get { return ResourceManager.GetString("FieldMaxLenght", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0}.
        /// </summary>
        public static string NameToString
        {
            get { return ResourceManager.GetString("NameToString", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} x {1} x {2} inches.
        /// </summary>
        public static string FormatDimension
        {
            get { return ResourceManager.GetString("FormatDimension", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} pounds.
        /// </summary>
        public static string WeightFormat
        {
            get { return ResourceManager.GetString("WeightFormat", resourceCulture); }
        }

        /// <summary>
        ///   Looks up a localized string similar to The value {0} must be between {1} and {2}..
        /// </summary>
        public static string ValueMustBeBetween
        {
            get { return ResourceManager.GetString("ValueMustBeBetween", resourceCulture); }
        }
    }
}
