/*
 * Names plain and gzip-compressed text, JSON and XML formats as string constants, which are copied
 * into each referencing assembly when it compiles.
 */
namespace StandardPure
{
    public static class FormatsHelper
    {
        public const string Format_TEXT = "TEXT";
        public const string Format_JSON = "JSON";
        public const string Format_XML = "XML";
        public const string Format_GZIP_JSON = "GZIP_JSON";
        public const string Format_GZIP_XML = "GZIP_XML";
        public const string Format_GZIP_TEXT = "GZIP_TEXT";
    }
}
