namespace Valrator.Libraries.CoreFramework
{
    using System;

    /// <summary>
    /// Fills the "{baseUri}" placeholder in HTML templates stored as embedded resources.
    /// </summary>
    public static class CoreTemplateUtility
    {
        /// <summary>
        /// Retrieves a template string and replaces the base uri.
        /// </summary>
        /// <param name="template">
        /// The name of the template file relative to the project root directory.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetTemplate(string template, Uri baseUri)
        {
            // A null template name is rejected here; a name that matches no resource gives null
            // html from GetString, which the Replace call cannot accept.
            template = template ?? throw new ArgumentNullException(nameof(template));

            var html = EmbeddedResource.GetString(template);

            return baseUri is not null ? html.Replace("{baseUri}", baseUri.AbsoluteUri) : html;
        }
    }
}
