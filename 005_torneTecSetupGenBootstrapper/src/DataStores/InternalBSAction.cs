using System;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Container-related internal bootstrapper action. This class represents the possible internal Bootstrapper action
    /// </summary>
    public class InternalBSAction
    {

        /// <summary>
        /// Method for executing bootstrapper action
        /// </summary>
        /// <param name="args">Sting argument which will passed to this method</param>
        /// <returns>true for success, false for fail when executing this action</returns>
        public delegate bool ExecuteInternalBSActionMethod(string args);

        // -------------------------------------------------------------------------
        // those are accessed through the setter/getter methods
        // -------------------------------------------------------------------------
        private string m_name;
        /// <summary>
        /// m_method is not set by the default or single-argument constructors, so Method stays null
        /// unless it is assigned.
        /// </summary>
        private string m_arguments;
        private string m_method;

        /// <summary>
        /// Name of the bootstrapper internal action  
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_name;
            }
            set
            {
                this.m_name = value;
            }
        }

        /// <summary>
        /// Arguments which will passed to the action <see cref="ExecuteInternalBSActionMethod"/>
        /// </summary>
        public string Args
        {
            get
            {
                return this.m_arguments;
            }
            set
            {
                this.m_arguments = value;
            }
        }

        /// <summary>
        /// Method which contains bootstrapper Action core algorithm  
        /// </summary>
        public string Method
        {
            get
            {
                return this.m_method;
            }
            set
            {
                this.m_method = value;
            }
        }

        /// <summary>
        /// Default constructor 
        /// </summary>
        public InternalBSAction()
        {
            // Only the default constructor sets empty strings. The name-only constructor leaves
            // Args null, and a null Args makes parseArgs throw.
            this.m_name = String.Empty;
            this.m_arguments = String.Empty;
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="name">Name of the bootstrapper internal action </param>
        public InternalBSAction(String name)
        {
            // Args and Method are left null here.
            this.m_name = name;
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="name">Name of the bootstrapper internal action</param>
        /// <param name="method">Name of the implemented method Method which contains bootstrapper Action core algorithm</param>
        public InternalBSAction(String name, string method)
        {
            this.m_method = method;
            this.m_name = name;
        }

        /// <summary>
        /// Parser for the argoment string 
        /// </summary>
        /// <param name="arguments">BS Action arguments </param>
        /// <returns>returns array of tokens</returns>
        public string[] parseArgs(string arguments)
        {
            // Splits on single spaces only, so consecutive spaces produce empty tokens, for
            // example "a  b" gives {"a", "", "b"}. Quoted arguments are not kept together, and a
            // null input throws NullReferenceException.
            return arguments.Split(' ');
        }

    }
}
