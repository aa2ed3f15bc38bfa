using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Zalmevik.Garratia.Properties;
namespace Zalmevik.Garratia
{
	/// <summary>
	/// Parses switches in the forms -name, --name and /name. A value follows after '=' or ':' or as
	/// the next argument. Surrounding quotes are stripped. For each name, only its first occurrence
	/// is kept.
	/// </summary>
	public class Arguments
	{
		Dictionary<string, string> m_parameters;
		Dictionary<string, string> m_parametersOriginal;
		
		public Arguments(String[] args, IEqualityComparer<string> comparer = null)
		{
			m_parameters = comparer != null ? 
				new Dictionary<string, string>(comparer) : new Dictionary<string, string>();
			m_parametersOriginal = comparer != null ? 
				new Dictionary<string, string>(comparer) : new Dictionary<string, string>();
			
			if (args == null) return;
			
			// Split is capped at 3 parts, so only the first separator after the prefix divides
			// name from value; "/a:b:c" gives name "a" and value "b:c".
			Regex Spliter = new Regex(@"^-{1,2}|^/|=|:",
				RegexOptions.IgnoreCase | RegexOptions.Compiled);

			Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
				RegexOptions.IgnoreCase | RegexOptions.Compiled);

			string Parameter = null;
			string[] Parts;

			// Valid parameters forms:
			// {-,/,--}param{ ,=,:}((",')value(",'))
			// Examples: 
			// -param1 value1 --param2 
			// /param3:"Test-:-work" 
			// /param4=happy 
			// -param5 '--=nice=--'

			foreach (string Txt in args)
			{
				// Try to split the name and value
				Parts = Spliter.Split(Txt, 3);
				// Text that does not begin with a switch prefix is a value as a whole
				if (Parts.Length > 1 && Parts[0].Length > 0)
					Parts = new string[] { Txt };

				switch (Parts.Length)
				{
					// Found a value (for the last parameter 
					// found (space separator))
					case 1:
						// A bare word only counts as a value if a name is waiting; otherwise it is
						// ignored.
						if (Parameter != null)
						{
							if (!m_parameters.ContainsKey(Parameter))
							{
								Parts[0] = Remover.Replace(Parts[0], "$1");

								m_parameters.Add(Parameter, Parts[0]);
								m_parametersOriginal.Add(Parameter, Parts[0]);
							}
							Parameter = null;
						}
						break;
					// Found just a parameter
					case 2:
						// A new switch turns a waiting name into a flag with the value "true". In
						// the original values that flag is stored as null.
						if (Parameter != null)
						{
							if (!m_parameters.ContainsKey(Parameter))
							{
								m_parameters.Add(Parameter, "true");
								m_parametersOriginal.Add(Parameter, null);
							}
						}
						Parameter = Parts[1];
						break;
					// Parameter with enclosed value to the next space
					// Example: -param2 ="Test-:-work" 
					//     or:  -param2=happy
					case 3:
						if (Parameter != null)
						{
							if (!m_parameters.ContainsKey(Parameter))
							{
								m_parameters.Add(Parameter, "true");
								m_parametersOriginal.Add(Parameter, null);
							}
						}
						Parameter = Parts[1];
						// Remove possible enclosing characters (",')
						if (!m_parameters.ContainsKey(Parameter))
						{
							Parts[2] = Remover.Replace(Parts[2], "$1");
							m_parameters.Add(Parameter, Parts[2]);
							m_parametersOriginal.Add(Parameter, Parts[2]);
						}
						Parameter = null;
						break;
					default:
						break;
				}
			}
			// In case a parameter is still waiting
			if (Parameter != null && !m_parameters.ContainsKey(Parameter))
			{
				m_parameters.Add(Parameter, "true");
				m_parametersOriginal.Add(Parameter, null);
			}
		} // end of Arguments()

		public string this[string name]
		{
			get
			{
				if (m_parameters.ContainsKey(name))
					return (m_parameters[name]);
				return (null);
			}
		}

		/// <summary>
		/// Original parameters and values from user's command-line.
		/// </summary>
		public Dictionary<string,string> OriginalParameters
		{
			get
			{
				return m_parametersOriginal;
			}
		}
	}
}
