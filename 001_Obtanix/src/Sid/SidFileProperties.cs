/*
 * Holds descriptive settings for one SID file: identifier, specification, description, location
 * and file name. They are plain get/set properties with no validation or derived values.
 */
namespace Obtanix.Sid
{
	public class SidFileProperties
	{
		private ApplicationIdentifier _identifier;
		private string _specification;
		private string _description;
		private string _location;
        private string _fileName;

		/// <summary>
		/// Sets nothing. The string properties stay null until a caller assigns them.
		/// </summary>
		public SidFileProperties()
		{
		}

		public ApplicationIdentifier Identifier
		{
			get
			{
				return _identifier;
			}
			set
			{
				_identifier = value;
			}
		}

		public string Specification
		{
			get
			{
				return _specification;
			}
			set
			{
				_specification = value;
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

		public string Location
		{
			get
			{
				return _location;
			}
			set
			{
				_location = value;
			}
		}

        public string FileName
        {
          get
          {
            return _fileName;
          }
          set
          {
            _fileName = value;
          }
        }
	}
}
