/*
 * A division with a required Id, EffectiveId and Name that must be set when it is created. It also
 * has external group ids that start empty, an optional BrandId and an IsBaseTenant flag.
 */
using System.Collections.Generic;

namespace Selrodex.UnifiedClient.Services.Models;

public class Division
{
    public required string Id { get; set; }

    public required string EffectiveId { get; set; }

    public required string Name { get; set; }

    public List<string> ExternalGroupIds { get; set; } = new List<string>();

    public string? BrandId { get; set; }

    public bool IsBaseTenant { get; set; }
}
