using System;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Reads named arguments of the process command line, written /name:value, /name=value,
    /// -name:value or -name=value; a name without value (/name) reads as "true".
    /// </summary>
    public static class CommandLine
    {
        /// <summary>
        /// Gets the value of a named argument converted to <typeparamref name="T"/>, or
        /// <paramref name="defaultValue"/> when the argument is absent or does not convert. Names
        /// compare without regard to case; the last occurrence wins.
        /// </summary>
        public static T GetArgument<T>(string name, T defaultValue)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            string value = null;
            var found = false;
            var args = Environment.GetCommandLineArgs();
            for (var i = 1; i < args.Length; i++)
            {
                var arg = args[i];
                if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
                    continue;

                var separator = arg.IndexOfAny(new[] { ':', '=' }, 1);
                var argName = separator < 0 ? arg.Substring(1) : arg.Substring(1, separator - 1);
                if (!argName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    continue;

                found = true;
                value = separator < 0 ? "true" : arg.Substring(separator + 1);
            }
            return found ? Conversions.ChangeType(value, defaultValue) : defaultValue;
        }
    }
}
