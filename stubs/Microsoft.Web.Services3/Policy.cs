// Stand-in for WSE 3.0's Policy and PolicyAssertion (the package is not served here): the
// assertions of a policy make the filters that a message passes through.
using System.Collections.ObjectModel;

namespace Microsoft.Web.Services3.Design
{
    public class FilterCreationContext
    {
    }

    /// <summary>
    /// One requirement of a policy; each side and direction gets its filter, or null for none.
    /// </summary>
    public abstract class PolicyAssertion
    {
        public abstract SoapFilter CreateClientOutputFilter(FilterCreationContext context);
        public abstract SoapFilter CreateClientInputFilter(FilterCreationContext context);
        public abstract SoapFilter CreateServiceInputFilter(FilterCreationContext context);
        public abstract SoapFilter CreateServiceOutputFilter(FilterCreationContext context);
    }

    public class Policy
    {
        private readonly Collection<PolicyAssertion> assertions = new Collection<PolicyAssertion>();

        public Collection<PolicyAssertion> Assertions
        {
            get { return assertions; }
        }
    }
}
