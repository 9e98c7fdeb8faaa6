/*
 * Builds domain PrincipalContext objects that connect on port 636 with Negotiate authentication
 * and SSL, reading the domain name, and by default the container, from the DirectoryService
 * configuration section.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Web;
using Microsoft.Extensions.Configuration;

namespace SolbeLor.Agent.Connector.Factories
{
    // ReSharper disable UnusedMember.Global
    public class PrincipalContextFactory
    {
        private readonly IConfiguration _configuration;

        public PrincipalContextFactory(IConfiguration configuration)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public PrincipalContext Create()
            => Create(_configuration["DirectoryService:Container"]);

        /// <summary>
        /// The port is appended to the configured domain name, so that setting must hold a bare
        /// domain name without a port.
        /// </summary>
        public PrincipalContext Create(string container)
            => new(ContextType.Domain, _configuration["DirectoryService:Domain"]+":636", container,ContextOptions.Negotiate | ContextOptions.SecureSocketLayer);

        public PrincipalContext CreateForDomain(string dnsName)
            => new(ContextType.Domain, dnsName+":636", null,ContextOptions.Negotiate | ContextOptions.SecureSocketLayer);
    }
}
