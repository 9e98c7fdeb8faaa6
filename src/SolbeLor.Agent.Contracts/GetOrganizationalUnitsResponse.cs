/*
 * Organizational units as returned, each with its GUID, optional parent GUID, members and extra
 * properties.
 */
using System;
using System.Collections.Generic;

namespace SolbeLor.Agent.Contracts;

public class GetOrganizationalUnitsResponse
{
    public IReadOnlyList<OrganizationalUnit> Units { get; init; } = [];

    public class OrganizationalUnit
    {
        public string Name { get; init; } = string.Empty;
        public Guid ObjectGuid { get; init; }
        public Guid? ParentObjectGuid { get; init; }
        /// <summary>
        /// Members and Properties default to empty, so an omitted value is empty rather than null.
        /// </summary>
        public IReadOnlyList<string> Members { get; init; } = [];

        /// <summary>
        /// Values are untyped objects, so readers must cast each by its expected type.
        /// </summary>
        public IDictionary<string, object> Properties { get; init; } =
            new Dictionary<string, object>();
    }
}
