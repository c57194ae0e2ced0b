/*
 * Moves values in both directions between worksheet cells and either the pharmacokinetic model or
 * the persisted settings object `set`, covering dialysis, renal function and general options. It
 * also handles drug data: it exports and imports drug names as tab-separated text, dumps database
 * tables as SQL INSERT scripts next to copied DDL files, and launches the external DatMan tool
 * after writing its connection file. Model edits go through `pman.DoComm` commands, each batch
 * followed by `pman.DoBuild` so that `FindObject` can see the result. SimulationInit caches the
 * chart and named ranges in fields for the simulation code to use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Windows.Forms;
using Sysatro.Dialogs;
using Sysatro.Dorvoza.MwpLib;
using Sysatro.Dorvoza.DatLib;
using Sysatro.Dorvoza.ModObj;
using Sysatro.Dorvoza.ModLib;
using Sysatro.Dorvoza.PatLib;
using Sysatro.Dorvoza.OutSsg;
using Sysatro.Dorvoza.PolExp;
using Sysatro.Dorvoza.MatLib;
using Sysatro.Dorvoza.PluLib;
using Sysatro.Dorvoza.ModFit;
using Sysatro.Dorvoza.ModSim;
using System.Diagnostics;
using Patient = Sysatro.Dorvoza.PatLib.Patient;

namespace Sysatro.Dorvoza.PlugIns
{
	public partial class MwPharm : PlugInGear
	{
		#region Settings

		/// <summary>
		/// Pushes the dialysis choices on the sheet into the model and does nothing when no case is
		/// active. Objects are only added when their mode is chosen and they are missing. Changing
		/// a mode is handled by deleting the object first through the trigger, so the add branches
		/// below rebuild it.
		/// </summary>
		private void ReadDialysisSettings(string trig = null)
		{
			if (ActiveState.caseID == 0) return;

			// Rerun model on trigger

			if (trig != null)
			{
				// Deleting the triggering object and rebuilding makes the lookups below return
				// null for it, so a changed mode gets a fresh object (for example switching PD to
				// IPD swaps the object type under the same name "PD").
				if      (trig == "txtHDmode") pman.DoComm("Del,HD");
				else if (trig == "txtPDmode") pman.DoComm("Del,PD");
				else if (trig == "txtCDmode") pman.DoComm("Del,CD");

				pman.DoBuild(ref model, true);
			}

			// Get objects

			TCompartment C01 = model.FindObject<TCompartment>("C01", false);
			TReference   R01 = model.FindObject<TReference>("R01");

			THemoDialysis HD = model.FindObject<THemoDialysis   >("HD");
			// Either dialysis type may own the name "PD", so it is held as TObject and resolved by
			// trying both types.
			TObject       PD = model.FindObject<TPeriDialysis   >("PD");
			if (PD == null) PD = model.FindObject<TIPeriDialysis>("PD");
			TCRRT         CD = model.FindObject<TCRRT           >("CD");

			// Add, link, and customize

			if (HDmode.Key(txtHDmode.Text) != HDmodes.None && HD == null)
			{
				// The object is added, linked to C01, then the model is rebuilt; the lookup on the
				// next statement only finds it after that rebuild.
				pman.DoComm("Add,HD,THemoDialysisP,142,110");
				pman.DoComm("Link,C01,HD");
				pman.DoBuild(ref model, true);

				HD = model.FindObject<THemoDialysis>("HD");

				// Event visibility is set only when R01 exists, using R01's maximum value.
				if (R01 != null)
					EventVis(HD, R01.Max.Value);
			}

			if (PDmode.Key(txtPDmode.Text) != PDmodes.None)
			{
				if (PD == null)
				{
					// The mode decides the object type: PD adds TPeriDialysisP, any other non-None
					// mode adds TIPeriDialysisP.
					if (PDmode.Key(txtPDmode.Text) == PDmodes.PD)
						pman.DoComm("Add,PD,TPeriDialysisP,142,74");
					else
						pman.DoComm("Add,PD,TIPeriDialysisP,142,74");

					pman.DoComm("Link,C01,PD");
					pman.DoBuild(ref model, true);

					if (PDmode.Key(txtPDmode.Text) == PDmodes.PD)
						PD = model.FindObject<TPeriDialysis>("PD");
					else
						PD = model.FindObject<TIPeriDialysis>("PD");

					// The new dialysis object gets its own substance built from C01's substance
					// name and molecular weight.
					PD.Substance = new TSubstance(C01.Substance.Name, C01.Substance.MolWeight);

					if (R01 != null)
						EventVis(PD, R01.Max.Value);

					// Seeding the cell from the new object's default means the write-back just
					// below stores that same value on the call that creates it.
					if (PD is TPeriDialysis)
						txtPDDose.Value = (PD as TPeriDialysis).Dose.UnitValue;
					else if (PD is TIPeriDialysis)
						txtPDVol.Value = (PD as TIPeriDialysis).Volume.UnitValue;
				}

				// On every call with a PD mode, the dose or volume from the sheet overwrites the
				// object's value in its current unit.
				if      (PD is TPeriDialysis)
					(PD as TPeriDialysis).Dose.UnitValue = MathExt.Convert<double>(txtPDDose.Value);
				else if (PD is TIPeriDialysis)
					(PD as TIPeriDialysis).Volume.UnitValue = MathExt.Convert<double>(txtPDVol.Value);
			}

			// The CD mode cell is interpreted through the HDmode lookup, and a missing CD object
			// is only added and linked, with no further settings.
			if (HDmode.Key(txtCDmode.Text) != HDmodes.None && CD == null)
			{
				pman.DoComm("Add,CD,TCRRT,142,146");
				pman.DoComm("Link,C01,CD");
				pman.DoBuild(ref model, true);
			}
		}

		/// <summary>
		/// Shows the model's dialysis state on the sheet, the reverse of ReadDialysisSettings. Row
		/// offsets are relative to txtHDmode: all rows from -2 to 7 are hidden first. With an
		/// active case, rows -2 to 2 and 6 to 7 are shown again, so rows 3 to 5 stay hidden.
		/// </summary>
		private void WriteDialysisSettings()
		{
			// Hide all rows

			txtHDmode.Range[-2, 0, 7, 0].EntireRow.Hidden = true;

			// Set defaults in case model is idle

			txtHDmode.Value = HDmode[HDmodes.None];
			// These None defaults remain when no case is active or when the objects are missing.
			txtPDmode.Value = PDmode[PDmodes.None];

			// Write model state

			if (ActiveState.caseID != 0)
			{
				txtHDmode.Range[-2, 0, 2, 0].EntireRow.Hidden = false;
				txtHDmode.Range[ 6, 0, 7, 0].EntireRow.Hidden = false;

				THemoDialysis HD = model.FindObject<THemoDialysis>("HD");

				TObject       PD = model.FindObject<TPeriDialysis   >("PD");
				if (PD == null) PD = model.FindObject<TIPeriDialysis>("PD");

				if (HD != null) txtHDmode.Value = HDmode[HDmodes.HD];

				if (PD != null)
				{
					// Only one of the volume and dose rows stays visible: a TPeriDialysis shows
					// dose, a TIPeriDialysis shows volume.
					txtPDVol . EntireRow.Hidden = PD is TPeriDialysis;
					txtPDDose. EntireRow.Hidden = PD is TIPeriDialysis;

					if      (PD is TPeriDialysis)
					{
						txtPDmode        .  Value = PDmode[PDmodes.PD];
						txtPDCL          .  Value = (PD as TPeriDialysis).CL.UnitValue;
						// The cell to the right of each value cell receives the unit name that
						// matches the value.
						txtPDCL .Offset(0, 1).Value = (PD as TPeriDialysis).CL.Unit.Name;
						txtPDDose        .  Value = (PD as TPeriDialysis).Dose.UnitValue;
						txtPDDose.Offset(0, 1).Value = (PD as TPeriDialysis).Dose.Unit.Name;
					}
					else if (PD is TIPeriDialysis)
					{
						txtPDmode        .  Value = PDmode[PDmodes.IPD];
						txtPDCL          .  Value = (PD as TIPeriDialysis).CL.UnitValue;
						txtPDCL .Offset(0, 1).Value = (PD as TIPeriDialysis).CL.Unit.Name;
						txtPDVol         .  Value = (PD as TIPeriDialysis).Volume.UnitValue;
						txtPDVol.Offset(0, 1).Value = (PD as TIPeriDialysis).Volume.Unit.Name;
					}
				}
			}
		}

		/// <summary>
		/// Fills the renal function cells from `set`: the fixed renal function is looked up for the
		/// current age, and the weight option and KChild come straight from the settings.
		/// </summary>
		private void WriteRFuncSettings(Patient.ERFunc rfunc)
		{
			txtPatRFunc .Value = RFunc [GetFixedRFunc(CalcAge(), set)];
			txtPatRFuncW.Value = RFuncW[set.RFuncW];
			txtPatKChild.Value = set.KChild;
		}

		private void ReadRFuncSettings(Patient.ERFunc rfunc)
		{
			// Stores the fixed renal function against the current age, the mirror of GetFixedRFunc
			// in WriteRFuncSettings.
			SetFixedRFunc(CalcAge(), set, rfunc);
			set.RFuncW = RFuncW.Key(txtPatRFuncW.Text);
			// 0.55 is passed as the default for KChild, in the same position where SaveSettings
			// passes 10 for the error percentages.
			set.KChild = MathExt.Convert(txtPatKChild.Value, null, 0.55);
		}

		/// <summary>
		/// Loads the persisted settings and copies them into the option cells. MedDate and Quality
		/// are mapped from stored keys to display text. Renal function cells are written only when
		/// the fixed option is on. The theme and the language are applied last.
		/// </summary>
		private void LoadSettings()
		{
			set.Load();
			txtMedDate        .Value = MedDate        [set.MedDate];
			txtTheme          .Value =                 set.Theme;
			txtLang           .Value =                 set.Language;
			txtParamErr       .Value =                 set.ParamErr;
			txtAssayErr       .Value =                 set.AssayErr;
			txtBhUnit         .Value =                 set.BhUnit;
			txtBwUnit         .Value =                 set.BwUnit;
			txtCrUnit         .Value =                 set.CrUnit;
			txtLfUnit         .Value =                 set.LfUnit;
			txtQuality        .Value = Quality        [set.Quality];
			txtPaperSize      .Value =                 set.PaperSize;
			txtPrintLogo      .Value =                 set.PrintLogo;
			txtPatReport      .Value =                 set.PatReport;
			txtHisReport      .Value =                 set.HisReport;
			txtSimReport      .Value =                 set.SimReport;
			txtFitReport      .Value =                 set.FitReport;
			txtDosReport      .Value =                 set.DosReport;
			chxRFuncFixed     .Checked =               set.RFuncFixed;

			if (set.RFuncFixed)
			{
				WriteRFuncSettings(RFunc.Key(txtPatRFunc.Text));
			}

			ApplyTheme(set.Theme);
			// ApplyLanguage is skipped when the language is "EN".
			if (set.Language != "EN")
			ApplyLanguage(set.Language);
		}

		/// <summary>
		/// Reads the option cells back into `set` and saves them, the mirror of LoadSettings.
		/// MedDate is found by matching cell text against dictionary values, and LINQ First throws
		/// if no entry matches.
		/// </summary>
		private void SaveSettings()
		{
			set.MedDate    = MedDate    .First(pair => pair.Value == txtMedDate.Text).Key;
			set.Theme      =                                         txtTheme     .Text;
			set.Language   =                                         txtLang      .Text;
			set.ParamErr   = MathExt.Convert<double>(                txtParamErr  .Value, null, 10);
			set.AssayErr   = MathExt.Convert<double>(                txtAssayErr  .Value, null, 10);
			set.BhUnit     =                                         txtBhUnit    .Text;
			set.BwUnit     =                                         txtBwUnit    .Text;
			set.CrUnit     =                                         txtCrUnit    .Text;
			set.LfUnit     =                                         txtLfUnit    .Text;
			set.Quality    = Quality    .Key(                        txtQuality   .Text);
			set.PaperSize  =                                         txtPaperSize .Text;
			set.PrintLogo  =                                         txtPrintLogo .Text;
			set.PatReport  =                                         txtPatReport .Text;
			set.HisReport  =                                         txtHisReport .Text;
			set.SimReport  =                                         txtSimReport .Text;
			set.FitReport  =                                         txtFitReport .Text;
			set.DosReport  =                                         txtDosReport .Text;
			set.RFuncFixed =                                         chxRFuncFixed.Checked;

			// The fixed renal function is stored only while its checkbox is on, and this runs
			// before Save so the stored file includes it.
			if (set.RFuncFixed)
			{
				ReadRFuncSettings(RFunc.Key(txtPatRFunc.Text));
			}

			set.Save();
		}

		#endregion
		#region Database

		/// <summary>
		/// Exports all drugs to a user-chosen tab-separated UTF-8 file with a header row. Rows are
		/// sorted by lower-cased local name. Missing local names are first filled from DrugName, so
		/// every row has a value in the first column.
		/// </summary>
		private void ExportNames()
		{
			string path   = "DrugNames.txt";
			string folder = DocPath;
			string filter = "Text file (*.txt)|*.txt";

			if (!FileBox.SaveFile(ref path, folder, "txt", filter)) return;

			// Set unassigned LOC names

			dbMwPharm.Execute("UPDATE Drug SET DrugNameLOC = DrugName WHERE DrugNameLOC IS NULL");

			// Retrieve data

			List<TRecord> data = dbMwPharm.List("Drug", null, "Lower(DrugNameLOC)");

			// A null list signals a database error; an empty list only reports that there is
			// nothing to export.
			if (data == null)
			{
				pman.DoStatus(Msg("msgDbError") + " : " + dbMwPharm.Error);
				MessageDialog.Display(wbPlugin, dbMwPharm.Error, Msg("msgDbError"));
				return;
			}

			if (data.Count == 0)
			{
				pman.DoStatus(Msg("msgNoExpDrugs"));
				return;
			}

			// Build text

			int  idx = 0;
			string format = "{0}\t{1}\t{2}\t{3}";

			try
			{
				using (StreamWriter writer = new StreamWriter(path, false, System.Text.Encoding.UTF8))
				{
					writer.WriteLine(string.Format(format, "DrugNameLOC", "DrugName", "ATCode", "DrugDesc"));

					foreach (TRecord record in data)
					{
						idx++;
						// Integer progress per record, for example record 3 of 8 gives 300/8 = 37.
						// A null record still counts toward progress but writes no line.
						pman.DoProgress(idx * 100 / data.Count);

						if (record != null)
						{
							writer.WriteLine(string.Format(format, 
								record["DrugNameLOC"], 
								record["DrugName"], 
								record["ATCode"], 
								record["DrugDesc"]));
						}
						else DBErrorMessage();
					}

					pman.DoProgress(100);
					pman.DoStatus(Msg("msgOkExpDrugs"));
				}
			}
			catch (Exception err)
			{
				pman.DoStatus(Msg("msgFileError") + " : " + err.Message);
				MessageDialog.Display(wbPlugin, err.Message, Msg("msgFileError"));
			}
		}

		/// <summary>
		/// Imports a tab-separated name file, the format ExportNames writes, storing each row
		/// through one ODBC connection inside one transaction. Any store failure throws, and no row
		/// is committed.
		/// </summary>
		private void ImportNames()
		{
			string path   = "DrugNames.txt";
			string folder = DocPath;
			string filter = "Text file (*.txt)|*.txt";

			if (!FileBox.OpenFile(ref path, folder, "txt", filter)) return;

			long count = 0;
			// Progress compares summed UTF-8 byte counts of the lines, which exclude line endings,
			// with the file length. For example, after 500 of 1000 bytes it shows 50, and it
			// reaches 100 only through the explicit call after the loop.
			long total = new FileInfo(path).Length;

			// Set unassigned LOC names

			dbMwPharm.Execute("UPDATE Drug SET DrugNameLOC = DrugName WHERE DrugNameLOC IS NULL"); // Update LOC

			// Open file and transaction

			try
			{
				using (StreamReader reader = new StreamReader(path))
				{
					string line;

					using (System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(dbMwPharm.Connection))
					{
						System.Data.Odbc.OdbcTransaction tran = null;

						try
						{
							// Open conn and transaction

							conn.Open();
							tran = conn.BeginTransaction();

							// Read file

							while ((line = reader.ReadLine()) != null)
							{
								count += System.Text.UTF8Encoding.UTF8.GetByteCount(line);
								pman.DoProgress((int) (count * 100 / total));

								// Skips the header row that ExportNames writes.
								if (line.StartsWith("DrugNameLOC")) continue; // Header

								// Appending three tabs guarantees at least four items after Split:
								// "A\tB" becomes "A\tB\t\t\t", which splits into "A", "B", "", "",
								// "", so items[2] and items[3] always exist.
								line += "\t\t\t";
								string[] items = line.Split('\t'); // Items

								for (int i = 0; i < items.Length; i++) // Empty --> null
								{
									// Only truly empty fields become null. A whitespace-only field
									// trims to "" and so passes the null checks below.
									items[i] = items[i] == "" ? null : items[i].Trim();
								}

								// Both the local name and DrugName are required; a line missing
								// either is skipped silently.
								if (items[0] == null) continue;
								if (items[1] == null) continue;

								TRecord data = new TRecord(); // Record

								data.Add("DrugNameLOC", items[0]);
								data.Add("DrugName"   , items[1]);
								data.Add("ATCode"     , items[2]);
								data.Add("DrugDesc"   , items[3]);
							
								// Passing conn and tran makes every store join the same
								// transaction, and a null result becomes an exception that leads
								// to the rollback below.
								data = dbMwPharm.Store("Drug", data, null, EStoreMode.Xlsx, conn, tran); // Store
								if (data == null) throw new Exception(dbMwPharm.Error);
							}

							// Commit

							pman.DoProgress(100);
							tran.Commit();
							pman.DoStatus(Msg("msgOkDrugNames"));
						}
						catch (Exception err)
						{
							try
							{
								// If conn.Open failed, tran is still null, so Rollback throws and
								// the inner catch reports msgNotRolledBack instead.
								tran.Rollback(); // Tran is closed, not released
								pman.DoStatus(Msg("msgRolledBack") + " : " + err.Message);
							}
							catch
							{
								pman.DoStatus(Msg("msgNotRolledBack") + " : " + err.Message);
							}
						}
					}
				}
			}
			catch (Exception err)
			{
				pman.DoStatus(Msg("msgFileError") + " : " + err.Message);
				MessageDialog.Display(wbPlugin, err.Message, Msg("msgFileError"));
			}
		}

		/// <summary>
		/// Fills the header and footer cells used by DumpDB3 for the chosen SQL dialect. The {0}
		/// placeholders are later replaced with the table name by string.Format. An unknown preset
		/// leaves both cells unchanged.
		/// </summary>
		private void ExportPreset()
		{
			string preset = txtPreset.Text;

			if (preset == "SQLite")
			{
				txtHeader.Value = "BEGIN TRANSACTION;";
				txtFooter.Value = "COMMIT;";
			}
			else if (preset == "MySQL")
			{
				txtHeader.Value = "SET NAMES 'utf8'; SET CHARACTER SET utf8; START TRANSACTION;";
				txtFooter.Value = "COMMIT;";
			}
			else if (preset == "SQL Server")
			{
				txtHeader.Value = "SET IDENTITY_INSERT {0} ON; BEGIN TRANSACTION;";
				txtFooter.Value = "COMMIT TRANSACTION; SET IDENTITY_INSERT {0} OFF;";
			}
		}

		/// <summary>
		/// Dumps the six tables in a fixed order and stops at the first failure, so the DDL files
		/// are copied only when every dump succeeded. The 5B to 5G prefixes order the data files
		/// after the copied files 0 to 5A, and any preset other than MySQL or SQLite takes the SQL
		/// Server folder.
		/// </summary>
		private void DumpDB3()
		{
			if (!DumpDB3("Patient", "5B-")) return;
			if (!DumpDB3("Drug"   , "5C-")) return;
			if (!DumpDB3("Diagram", "5D-")) return;
			if (!DumpDB3("MwpUser", "5E-")) return;
			if (!DumpDB3("Model"  , "5F-")) return;
			if (!DumpDB3("Casus"  , "5G-")) return;

			string folder = Path.Combine(Application.StartupPath, "PlugIns", "MwPharm", "Export");

			if (txtPreset.Text == "MySQL"     ) folder = Path.Combine(folder, "DDL-MySQL"    );
			else if (txtPreset.Text == "SQLite"    ) folder = Path.Combine(folder, "DDL-SQLite"   );
			else /* SQLServer */                     folder = Path.Combine(folder, "DDL-SQLServer");

			File.Copy(Path.Combine(folder, "0-Use.sql"       ), Path.Combine(DocPath, "Export", "0-Use.sql"       ), true);
			File.Copy(Path.Combine(folder, "1-Drop.sql"      ), Path.Combine(DocPath, "Export", "1-Drop.sql"      ), true);
			File.Copy(Path.Combine(folder, "2-Create.sql"    ), Path.Combine(DocPath, "Export", "2-Create.sql"    ), true);
			File.Copy(Path.Combine(folder, "3-Constraint.sql"), Path.Combine(DocPath, "Export", "3-Constraint.sql"), true);
			File.Copy(Path.Combine(folder, "4-Index.sql"     ), Path.Combine(DocPath, "Export", "4-Index.sql"     ), true);
			File.Copy(Path.Combine(folder, "5A-Syntax.sql"   ), Path.Combine(DocPath, "Export", "5A-Syntax.sql"   ), true);
			File.Copy(Path.Combine(folder, "Import.bat"      ), Path.Combine(DocPath, "Export", "Import.bat"      ), true);
		}

		/// <summary>
		/// Writes one table as a script of single-line INSERT statements between the formatted
		/// header and footer, returning false after reporting any error. A failure inside the query
		/// leaves the file with its header and the rows written so far, but no footer.
		/// </summary>
		private bool DumpDB3(string table, string prefix)
		{
			int count = 0;
			int total = 0;

			// For example, table "Drug" with prefix "5C-" writes Export\5C-Drug.sql under DocPath.
			string path = Path.Combine(Path.Combine(DocPath, "Export"), prefix + table + ".sql");

			try
			{
				dbMwPharm.Execute("UPDATE Drug SET DrugNameLOC = DrugName WHERE DrugNameLOC IS NULL"); // Update LOC

				using (StreamWriter writer = new StreamWriter(path, false, new System.Text.UTF8Encoding(false)))
				{
					writer.WriteLine(string.Format(txtHeader.Text, table));
					writer.WriteLine("");

					using (System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(dbMwPharm.Connection))
					{
						try
						{
							conn.Open();

							// Count records

							using (System.Data.Odbc.OdbcCommand comm = new System.Data.Odbc.OdbcCommand("SELECT COUNT(*) FROM " + table, conn))
							{
								// With zero records the read loop never runs, so the progress
								// division by total is never reached.
								total = (int)comm.ExecuteScalar();
							}

							// Generate syntax

							using (System.Data.Odbc.OdbcCommand comm = new System.Data.Odbc.OdbcCommand("SELECT * FROM " + table, conn))
							{
								using (System.Data.Odbc.OdbcDataReader read = comm.ExecuteReader())
								{
									while (read.Read())
									{
										count++;
										pman.DoProgress(count * 100 / total);

										TRecord record = TOdbc.Record(read);

										for (int i = 0; i < record.Count; i++) // Build values
										{
											string key = record[i].Key;

											// Values are converted to SQL literals in place: null
											// becomes null. Strings and DateTimes are quoted, with
											// DateTimes formatted by ToISO and embedded quotes
											// doubled, so O'Neil becomes 'O''Neil'. Everything
											// else uses invariant culture, so decimals always get
											// a '.' separator.
											if (record[key] == null       ) record[key] = "null"; // Null
											else if (record[key] is string
												|| record[key] is DateTime) 
											{
												record[key] = (record[key] is DateTime date ? date.ToISO() : record[key].ToString()).Replace("'", "''"); // 'quoted' if string or datetime
												record[key] = "'" + record[key].ToString() + "'";
											}
											else
												record[key] = System.Convert.ToString(record[key], System.Globalization.CultureInfo.InvariantCulture); // Number and everything else
										}

										// Column names and values are joined in record order,
										// giving for example INSERT INTO Drug(DrugName,ATCode)
										// VALUES('x',null);
										string statement = "INSERT INTO " + table + "(";

										for (int i = 0; i < record.Count; i++) // Insert items
											statement += record[i].Key + (i < record.Count - 1 ? "," : ") ");

										statement += "VALUES(";

										for (int i = 0; i < record.Count; i++) // Insert values
											statement += record[i].Value + (i < record.Count - 1 ? "," : ");");

										writer.WriteLine(statement);
									}
								}
							}
						}
						catch (Exception err)
						{
							pman.DoStatus(Msg("msgError") + ": " + err.Message);
							MessageDialog.Display(wbPlugin, err.Message, Msg("msgError"));
							return false;
						}
						finally
						{
							conn.Close();
						}
					}

					writer.WriteLine("");
					writer.WriteLine(string.Format(txtFooter.Text, table));

					// The reported count is the COUNT(*) taken before the rows were read.
					pman.DoStatus(string.Format(Msg("msgExpFromTable"), total, table));

					return true;
				}
			}
			catch (Exception err)
			{
				pman.DoStatus(Msg("msgError") + ": " + err.Message);
				MessageDialog.Display(wbPlugin, err.Message, Msg("msgError"));
				return false;
			}
		}

		/// <summary>
		/// Writes the current connection string to DatMan.ini under the roaming application data
		/// folder, creating the two folder levels if needed. It then starts DatMan.exe from the
		/// application folder without waiting for it, and any failure is only reported.
		/// </summary>
		private void StartDatMan()
		{
		    try
		    {
			    // Create folder for DatMan config file
			
			    string path;

			    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Sysatro");
			    if (!Directory.Exists(path)) Directory.CreateDirectory(path);

			    path = Path.Combine(path, "MwPharm++");
			    if (!Directory.Exists(path)) Directory.CreateDirectory(path);
			
			    path = Path.Combine(path, "DatMan.ini"); // Save conn
			    File.WriteAllText(path, set.Connect);
			
			    Process.Start(Application.StartupPath + @"\DatMan\DatMan.exe"); // Start
		    }
		    catch (Exception err)
		    {
			    pman.DoStatus(Msg("msgError") + ": " + err.Message);
			    MessageDialog.Display(wbPlugin, err.Message, Msg("msgError"));
		    }
		}

		#endregion
        #region Simulation

        /// <summary>
        /// Caches the simulation chart, its axes and series, and the named ranges of the
        /// simulation, bar and sim sheets in fields for later simulation code. factorX is reset to
        /// 1.
        /// </summary>
        private void SimulationInit()
        {
			shpSim = wsSimulation.Shapes["chtSim"];
			chtSim = shpSim.Chart;
			axisX = chtSim.Axes[AxisType.Category , AxisGroup.Primary];
			axisY = chtSim.Axes[AxisType.Value    , AxisGroup.Primary];
			series = chtSim.SeriesCollection;
			factorX = 1;

			output = wsSim.Range["output"];

			rngCursorX  = wsBar.Range["rngCursorX" ];
			rngCursorY  = wsBar.Range["rngCursorY" ];
			rngCursorX0 = wsBar.Range["rngCursorX0"];
			rngCursorY0 = wsBar.Range["rngCursorY0"];

			txtMarkerX  = wsBar.Range["txtMarkerX" ];
			txtMarkerY  = wsBar.Range["txtMarkerY" ];
			txtMarkerX0 = wsBar.Range["txtMarkerX0"];

			txtSimDate  = wsSimulation.Range["txtSimDate"];
			txtSimTauc  = wsSimulation.Range["txtSimTauc"];
			txtSimSpan  = wsSimulation.Range["txtSimSpan"];
			txtSimConc  = wsSimulation.Range["txtSimConc"];
			txtSimUser01= wsSimulation.Range["txtSimUser01"];
			txtSimUserV01=wsSimulation.Range["txtSimUserV01"];
			txtSimMIC   = wsSimulation.Range["txtSimMIC"];
			txtSimAUCC  = wsSimulation.Range["txtSimAUCC"];
			txtSimCI    = wsSimulation.Range["txtSimCI"];
			txtSimPOP   = wsSimulation.Range["txtSimPOP"];
			txtSimSD    = wsSimulation.Range["txtSimSD"];
			txtSimProf  = wsSimulation.Range["txtSimProf"];
			txtSimPage  = wsSimulation.Range["txtSimPage" ];
			txtSimScaleX= wsSimulation.Range["txtSimScaleX"];
			txtSimScaleY= wsSimulation.Range["txtSimScaleY"];

			txtSimN0    = wsSimulation.Range["txtSimN0"];
			txtSimGmax  = wsSimulation.Range["txtSimGmax"];

			// The cell right of the date shows its time part as hours and minutes.
			txtSimDate.Offset(0, 1).NumberFormat = "HH:mm";

            new SsgOutput(view, "Simulation.chtSim").Clear();
            chtSim.PlotVisibleOnly = true; // Otherwise fewer data displayed than it really is!

			// Attaches dropdown lists for page size and the two axis scales.
			SpecialCells.AddListbox(txtSimPage  , PageSize.VList);
			SpecialCells.AddListbox(txtSimScaleX, ScaleX  .VList);
			SpecialCells.AddListbox(txtSimScaleY, ScaleY  .VList);

			// Keeps the initial plot area top and height in fields.
			PlotAreaTop    = chtSim.PlotArea.Top;
			PlotAreaHeight = chtSim.PlotArea.Height;

			// A shared tooltip goes on the label cell left of each of these four inputs.
			TSymbol warning = new TSymbol { Description = "See status bar!" };
			foreach (IRange element in new IRange[] { txtSimN0, txtSimDate, txtSimSpan, txtSimGmax })
			    AddTooltip(element.Offset(0, -1), warning);
			
		}

		#endregion
	}
}
