/*
 * A mutable bag of terminal, restaurant and company details with public setters and no validation;
 * LoggerHelpers.AddIikoTags reads TerminalId and FrontVersion from it to build log tags.
 */
using System;

namespace Plugin.Sdk.Models;

public class GeneralTerminalInfo
{
    public Guid TerminalId { get; set; }
    public string? TerminalName { get; set; }
    public Guid TerminalsGroupId { get; set; }
    public string? TerminalsGroupName { get; set; }
    public string? RestaurantName { get; set; }
    public string? CompanyName { get; set; }
    /// <summary>
    /// It is nullable, yet AddIikoTags adds it to the tags with a null-forgiving operator, so a
    /// null here becomes a null tag value.
    /// </summary>
    public string? FrontVersion { get; set; }
    public string? ConfigsDirectoryPath { get; set; }
    public string? RestaurantAddress { get; set; }
    public int? RestaurantCrmId { get; set; }
    public string? RestaurantTaxId { get; set; }
    public string? RestaurantIikoUid { get; set; }
    public string? RestaurantDepartmentCode { get; set; }
    public Guid? RestaurantDepartmentId { get; set; }
    public Guid PluginUserId { get; set; }
    public string? RestaurantLegalAddress { get; set; }
    public string? RestaurantLegalName { get; set; }
    public string? RestaurantRegistrationNumber { get; set; }
}
