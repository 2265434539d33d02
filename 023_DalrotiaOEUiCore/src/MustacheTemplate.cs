/*
 * Fills a template by replacing each {{key}} with its value.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.UiCore {
    public class MustacheTemplate {
        private readonly string template;

        private MustacheTemplate( string template ) {
            this.template = template;
        }

        public static MustacheTemplate FromString( string template ) {
            return new MustacheTemplate( template );
        }

        public string Compile( IDictionary< string, string > hash ) {
            var result = this.template;
            foreach ( var keyValuePair in hash ) {
                // Each doubled brace escapes one literal brace in the format string, so key
                // "title" yields "{{title}}".
                var stringToReplace = string.Format( "{{{{{0}}}}}", keyValuePair.Key );
                // Pairs are applied in dictionary order, so a value that contains another {{key}}
                // may be replaced by a later pair.
                result = result.Replace( stringToReplace, keyValuePair.Value );
            }

            return result;
        }
    }
}
