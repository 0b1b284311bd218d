/*
 * Imports issue rules from a table. The importer offers three mappable fields. For each row from
 * the starting row, it reads a category id and checks that the category exists in the database. It
 * then builds a WcfIssueRule, validates it and collects it. The first failing row stops the import
 * with its row number appended. Only after every row passes are all the rules handed together to
 * IssueRuleGuiMultiUpdater.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Database;
using Database.Getters;
using Database.Validators;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.IssueRules
{
	public class IssueRuleImporter : AbstractImporter
	{
		public override string DisplayName { get; } = GUIStrings.IssueRules;

		public override ConditionLocations SelectHeaderRowCommandLocation { get; } = ConditionLocations.IssueRuleImporter_SelectHeaderRowCommand_CatchClause;
		public override ConditionLocations HeaderChoiceChangeCommandLocation { get; } = ConditionLocations.IssueRuleImporter_HeaderChoiceChangeCommand_CatchClause;
		public override ConditionLocations ImportExecuteLocation { get; } = ConditionLocations.IssueRuleImporter_ImportExecuteData_CatchClause;

		public IssueRuleImporter(IDisplayManagerInfo info) : base(info) { }

		protected override int? GetPermissionLocationId()
		{
			return EventLog.ROOT_LOCATION_ID;
		}

		protected override List<Permissions> GetImporterSpecificRequiredPermissions()
		{
			return new List<Permissions> { Permissions.SETTINGS_WRITE };
		}

		protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
		{
			// The NameId ids are the enum values that FindMappedColumn looks up in ExecuteImport,
			// so this list and the enum must stay in step.
			return new List<NameId>
				{
					new NameId((int)IssueRuleImportMappableFields.CategoryId, GUIStrings.IdentificationAbbreviation),
					new NameId((int)IssueRuleImportMappableFields.Name, GUIStrings.Name),
					new NameId((int)IssueRuleImportMappableFields.RuleSerialized, EnumStrings.ReportHeadersEnum_IssueRulesRuleInfo)
				};
		}

		protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
		{
			// Rows before startingRow, such as header rows, are skipped. With startingRow 1 and
			// five rows, rows 1 to 4 are imported.
			var rows = new List<DataRow>();

			for (var i = startingRow; i < table.Rows.Count; i++)
			{
				rows.Add(table.Rows[i]);
			}

			var categoryId = FindMappedColumn((int)IssueRuleImportMappableFields.CategoryId, mappedColumns);
			var name = FindMappedColumn((int)IssueRuleImportMappableFields.Name, mappedColumns);
			var ruleSerialized = FindMappedColumn((int)IssueRuleImportMappableFields.RuleSerialized, mappedColumns);


			var issueRules = new List<WcfIssueRule>();
			// The connection serves only the category lookups and is disposed before the updater
			// runs.
			using (var conn = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				conn.Open();

				var categoryGetter = new WcfCategoryGetter(conn, null, null);

				foreach (var row in rows)
				{
					try
					{
						var id = GetRequiredIntField(row, categoryId, FieldTypes.CategoryId, ImportExecuteLocation);
						var category = categoryGetter.GetByPrimaryKey(id);
						if (category == null)
						{
							throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>
								{
									new ValidationError(id, ValidationErrorTypes.CATEGORY_NOT_FOUND, FieldTypes.CategoryId, id.ToString(), string.Format("Category {0} not found", id))
								});
						}

						// If the serialized rule is blank or missing, the rule carries only the
						// category id, and the name column is not required.
						var serialized = GetOptionalStringField(row, mappedColumns, (int)IssueRuleImportMappableFields.RuleSerialized);
						WcfIssueRule issueRule;

						if (string.IsNullOrWhiteSpace(serialized))
						{
							issueRule = new WcfIssueRule(id);
						}
						else
						{
							issueRule = new WcfIssueRule(id, GetRequiredStringField(row, name, FieldTypes.Name, ImportExecuteLocation), serialized);
						}

						// Any validation error fails the whole import, not just this row.
						var validationErrors = WcfIssueRuleValidator.Validate(issueRule);
						if (validationErrors.Any())
						{
							throw new ToolControlValidationException(ImportExecuteLocation, validationErrors);
						}

						issueRules.Add(issueRule);
					}
					catch (ToolControlException e)
					{
						// The row number is 1-based over the whole table and counts skipped rows.
						// The third table row reports Row: 3 even when startingRow is 1.
						e.Condition.Details += $"({GUIStrings.Row}: {(table.Rows.IndexOf(row) + 1)})";
						throw;
					}
				}
			}

			// This line is reached only if no row threw, so a failing row means nothing is passed
			// to the updater.
			new IssueRuleGuiMultiUpdater(issueRules).Execute(mInfo);
		}

		/// <summary>
		/// The values double as the field ids shown to the column mapper.
		/// </summary>
		private enum IssueRuleImportMappableFields
		{
			CategoryId = 0,
			Name = 1,
			RuleSerialized = 2
		}
	}
}
