/*
 * Runs one LTE SISO active over-the-air test through a CMW500 LTE meter function. A template
 * string is parsed into a model and expanded into test points, one per condition of each enabled
 * frequency point. A background thread then positions polarization and turntable for each point
 * and captures TRP or TIS readings. Each reading is turned, with passive report data, into an
 * ActiveResultModel that is kept in trpRets or tisRets. On finish the results, path loss and
 * metadata go into GTB files, or the files are deleted on cancel. The expected call order is
 * TestCheck, then Initialized, then StartTest; instrument and file errors go through
 * TestException, whose answer decides between retrying and cancelling.
 */
using GARDENOR.TelriTro.Algorithm;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.FileOperation;
using GARDENOR.TelriTro.Algorithm.GtbManage;
using GARDENOR.TelriTro.Algorithm.KeyValue;
using GARDENOR.TelriTro.Algorithm.KeyValue.ResultModel;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Algorithm.Report.RoadDamage;
using GARDENOR.TelriTro.Base;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Base;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.TestProcess.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TestState = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus;

namespace GARDENOR.TelriTro.TestProcess.LteSiso
{
	/// <summary>
	/// The same template id given here is compared against activeModel.id or the template id in
	/// most methods, and any other id is rejected or skipped.
	/// </summary>
	[TIDAttribute(new string[] { "002002001" })]
	public class LteSisoTest : IDataAction, IDataBaseProcess, ITestCheck, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
	{
		// Only stores the raw template text; activeModel stays null until CreateTemplate parses
		// it, so CreateSequences and the device setup must not run before that.
		public LteSisoTest(string testID, string content)
		{
			this.TestID = testID;
			this.templateContent = content;
		}

		// Logs the error and raises TestException with the caller's ifCont flag, discarding
		// whatever the handler answers.
		public void TestErr(int ErrorCode, string Inf, bool ifCont = true)
		{
			LogHelper.Test(LogLevel.Error, Inf, LogDisplay.ConsoleOnly);
			Func<ExceptionArgs, ReturnInfo> testException = this.TestException;
			if (testException != null)
			{
				testException(new ExceptionArgs(this.TestID, Inf, ifCont, this.TestMode, ErrorCode));
			}
		}

		// Returns the handler's answer, or null when nobody subscribed, and always marks the error
		// as continuable. A two-argument call binds here rather than to the void overload, because
		// C# prefers the candidate that needs no default argument. Launch treats a null or isOK
		// answer as cancel, while DataOutput treats only a non-null isOK answer as cancel.
		public ReturnInfo TestErr(int ErrorCode, string Inf)
		{
			LogHelper.Test(LogLevel.Error, Inf, LogDisplay.ConsoleOnly);
			Func<ExceptionArgs, ReturnInfo> testException = this.TestException;
			if (testException == null)
			{
				return null;
			}
			return testException(new ExceptionArgs(this.TestID, Inf, true, this.TestMode, ErrorCode));
		}

		// Same event raise as TestErr but without logging; Launch's general exception handler uses
		// it with isContinue false.
		private void OnTestException(string msg, bool isContinue, int errorcode)
		{
			Func<ExceptionArgs, ReturnInfo> testException = this.TestException;
			if (testException == null)
			{
				return;
			}
			testException(new ExceptionArgs(this.TestID, msg, isContinue, this.TestMode, errorcode));
		}

		// Subscribers receive one item per measured point, carrying the final real and imaginary
		// values computed in DataOutput.
		public event Action<RawDataArgs> RawData;

		// Set in InitTestProcess for file names and metadata, and set again by StartTest, so
		// EndTest measures duration from the start of the worker thread.
		public DateTime testStartTime { get; private set; }

		// Flag value built by OR-ing each '&'-separated part of testType; bit 2 decides whether a
		// TRP result file is created and bit 3 whether a TIS file is created.
		public EnumModeType TestMode { get; private set; }

		public TestStatus Status { get; private set; }

		// Exposes the parsed model; it is null before CreateTemplate, so CheckConnect and
		// DisconnectDUT need a template first.
		public ITemplate Template
		{
			get
			{
				return this.activeModel;
			}
		}

		// Wraps one point's complex value in a single-element list. It tags the list with the TRP
		// report id for TRP points and with the TIS report id for every other type. Both ids are
		// only assigned in InitFile, so events raised before that carry empty strings.
		private void OnRawData(LteSisoTestPoint testPoint, double real, double imag)
		{
			List<TestResultData> list = new List<TestResultData>();
			TestResultData testResultData = new TestResultData();
			testResultData.values = new List<double>();
			testResultData.freq = testPoint.Freq;
			testResultData.phiAngle = testPoint.PhiTarget;
			testResultData.thetaAngle = testPoint.ThetaTarget;
			testResultData.polar = testPoint.PolarTarget;
			testResultData.values.Add(real);
			testResultData.values.Add(imag);
			list.Add(testResultData);
			Action<RawDataArgs> rawData = this.RawData;
			if (rawData == null)
			{
				return;
			}
			rawData(new RawDataArgs(list, default(TimeSpan), testPoint.testType, this.TestID, (testPoint.testType == EnumModeType.TRP) ? this.trpRepotID : this.tisReportID, null));
		}
		public Dictionary<string, string> DBPath { get; private set; } = new Dictionary<string, string>();
		// One GTB service per result file, keyed by TrpValue or TisValue, opened in
		// CreateFileInitGtb and kept open for the whole run; EndTest, OnWritePathloss and
		// DeleteTestFile walk these entries.
		private Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();
		// Filled by CheckFile and written unchanged into every open result file by
		// OnWritePathloss.
		private List<PathLoss> pathLosse = null;
		// Routes a computed result by its direction string, which is upper case here ("TX"/"RX").
		// Any other value is not stored and returns failure, and Launch then measures the same
		// point again.
		private ReturnInfo OnSaveRawData(ActiveResultModel data)
		{
			if (data.direction == "TX")
			{
				this.trpRets.Add(data);
				return new ReturnInfo(true, 0, null, Array.Empty<object>());
			}
			if (!(data.direction == "RX"))
			{
				return new ReturnInfo(false, 0, "test type error", Array.Empty<object>());
			}
			this.tisRets.Add(data);
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}

		// Handles the "Load" pattern result. It opens the passive report and reads its
		// "freq_scale" and "template" metadata; int.Parse throws if freq_scale is not an integer.
		// For each enabled frequency point whose direction matches the requested type, it writes
		// merged rows for that point's passive and rb frequencies. The same point loop as
		// CreateSequences applies, with "Tx" for TRP and "Rx" for TIS.
		private void WirteLoadResultData(GtbService gtbService, List<ActiveResultModel> testResults, EnumModeType type)
		{
			GtbService passiveService = new GtbService(this.activeModel.publicPart.keyActivePoints.passiveReport);
			int passiveFreq = 0;
			string passiveTemplate = null;
			passiveService.MetaSelect().ForEach(delegate (Meta i)
			{
				if (i.name == "freq_scale")
				{
					passiveFreq = int.Parse(i.value);
				}
				if (i.name == "template")
				{
					passiveTemplate = i.value;
				}
			});
			TemplateParam templateParam = YamlHelper.DeserializerParam<TemplateParam>(passiveTemplate);
			List<double> passiveFreqs = FreqChgHelper.FreqChg(templateParam.modeFreq.frequency);
			// Only this template id produces rows; for any other id both services are just closed.
			if (this.activeModel.id == "002002001")
			{
				LTERSCMW500DefaultModel model = this.activeModel;
				if (type == EnumModeType.TRP)
				{
					foreach (FreqPoint freqPoint in model.publicPart.keyActivePoints.freqPoints)
					{
						if (freqPoint.isEnabled && freqPoint.direction == "Tx")
						{
							this.WirteResultData(gtbService, passiveService, (double)freqPoint.passive.Value, passiveFreq, (double)freqPoint.rb.Value, testResults, true);
						}
					}
				}
				else if (type == EnumModeType.TIS)
				{
					foreach (FreqPoint freqPoint in model.publicPart.keyActivePoints.freqPoints)
					{
						if (freqPoint.isEnabled && freqPoint.direction == "Rx")
						{
							this.WirteResultData(gtbService, passiveService, (double)freqPoint.passive.Value, passiveFreq, (double)freqPoint.rb.Value, testResults, false);
						}
					}
				}
			}
			// The service passed in is the same instance held in DBObj, so that entry is closed
			// after this call and cannot be written again.
			gtbService?.Close();
			passiveService?.Close();
		}

		// Builds result rows by combining passive pattern data with the measured power for one rb
		// frequency. Passive rows are selected at round(passiveFreq * passiveFreqScale); for
		// example, 2140.5 with scale 1000 selects freq 2140500. For TRP each amplitude is added to
		// the stored powerRev, and for TIS it is subtracted from it. With powerRev 20 and
		// amplitude -3, TRP gives 17 and TIS gives 23. Any failure is logged with details and
		// rethrown as a plain exception without the inner error.
		private void WirteResultData(GtbService gtbTestService, GtbService gtbPassiveService, double passiveFreq, int passiveFreqScale, double rbFreq, List<ActiveResultModel> testResults, bool isTrp)
		{
			try
			{
				GtbDataModel gtbData = GtbDataFactory.CreateInstance(this.activeModel.publicPart.keyActivePoints.passiveReport, false);
				Dictionary<string, int> condition = new Dictionary<string, int>();
				condition.Add("freq", (int)Math.Round(passiveFreq * passiveFreqScale));
				List<string> selectColumns = new List<string> { "real", "imaginary" };
				gtbData.ResultModel.ResultSet = gtbPassiveService.ResultsSelect(condition, selectColumns);
				GridTestData gridTestData;
				CalcTest.CalcTestValue(gtbData, out gridTestData);
				double powerRev = 0.0;
				if (isTrp)
				{
					// Takes powerRev from the first stored result whose rbFreq matches under
					// CommonFunction.Contrast. If none matches, Find yields null and the
					// dereference throws, which the catch below converts.
					powerRev = this.trpRets.Find((ActiveResultModel i) => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
				}
				else
				{
					powerRev = this.tisRets.Find((ActiveResultModel i) => CommonFunction.Contrast(i.rbFreq, rbFreq)).powerRev;
				}
				Dictionary<Tuple<double, Polar, double, double>, IQResult> iqResults = new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
				foreach (KeyValuePair<Tuple<double, Polar, double, double>, double> amplitude in gridTestData.resultSetAmplitude)
				{
					IQResult iqResult = new IQResult();
					if (isTrp)
					{
						iqResult.real = powerRev + amplitude.Value;
					}
					else
					{
						iqResult.real = powerRev - amplitude.Value;
					}
					// The key keeps polarization, theta and phi from the passive grid but swaps
					// the passive frequency for rbFreq, so the rows are stored under the active
					// test frequency.
					iqResults.Add(new Tuple<double, Polar, double, double>(rbFreq, amplitude.Key.Item2, amplitude.Key.Item3, amplitude.Key.Item4), iqResult);
				}
				List<Result> results = new List<Result>();
				List<string> columns = new List<string>();
				columns.Add("real");
				columns.Add("imaginary");
				foreach (KeyValuePair<Tuple<double, Polar, double, double>, IQResult> iqItem in iqResults)
				{
					// Rows for the combined Total polarization are left out; only per-polarization
					// values are inserted.
					if (iqItem.Key.Item2 != Polar.Total)
					{
						Result result = new Result();
						result.columnValue = new List<double>();
						result.freq = rbFreq;
						result.polar = iqItem.Key.Item2;
						result.theta = iqItem.Key.Item3;
						result.phi = iqItem.Key.Item4;
						result.columnValue.Add(iqItem.Value.real);
						result.columnValue.Add(iqItem.Value.imaginary);
						results.Add(result);
					}
				}
				// The scale is read from the target file itself, so values are stored with that
				// file's scale factors rather than the global ones.
				ResultScale scale = gtbTestService.SelectScale();
				gtbTestService.ResultsInsert(results, columns, scale);
				if (isTrp)
				{
					// After the pattern rows, every stored result with a matching rbFreq is also
					// appended as an active-result record.
					gtbTestService.ResultActiveInsert(this.trpRets.FindAll((ActiveResultModel i) => CommonFunction.Contrast(i.rbFreq, rbFreq)));
				}
				else
				{
					gtbTestService.ResultActiveInsert(this.tisRets.FindAll((ActiveResultModel i) => CommonFunction.Contrast(i.rbFreq, rbFreq)));
				}
			}
			catch (Exception ex)
			{
				LogHelper.Test(LogLevel.Error, string.Format("Write result file error.{0}", ex), LogDisplay.GuiOnly);
				throw new Exception("Write result file error.");
			}
		}

		// Replaces the path-loss table in each open result file: existing rows are deleted first,
		// then pathLosse is inserted. It stops at the first null service or failed insert, so
		// later files stay untouched. With no entries in DBObj it reports success.
		private ReturnInfo OnWritePathloss()
		{
			foreach (GtbService gtbService in this.DBObj.Values)
			{
				if (gtbService == null)
				{
					return new ReturnInfo(false, 0, null, Array.Empty<object>());
				}
				gtbService.PathLossDelete();
				if (!gtbService.PathLossInsert(this.pathLosse))
				{
					return new ReturnInfo(false, 0, null, Array.Empty<object>());
				}
			}
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}

		// Handles the "None" pattern. Each stored result becomes one row with meterRawData as the
		// real part and 0.0 as the imaginary part, keyed by rbFreq, angles and polarization. Rows
		// use the global scale settings, and the service is closed afterwards.
		public void WirteResultData(GtbService gtbService, List<ActiveResultModel> testResults)
		{
			List<Result> results = new List<Result>();
			List<string> columns = new List<string>();
			columns.Add("real");
			columns.Add("imaginary");
			for (int i = 0; i < testResults.Count; i++)
			{
				Result result = new Result();
				result.columnValue = new List<double>();
				result.freq = testResults[i].rbFreq;
				result.phi = testResults[i].phiAngle;
				result.theta = testResults[i].thetaAngle;
				result.polar = testResults[i].polar;
				result.columnValue.Add(testResults[i].meterRawData);
				result.columnValue.Add(0.0);
				results.Add(result);
			}
			ResultScale scale = new ResultScale
			{
				result = GlobalConfig.ResultScale,
				theta = GlobalConfig.ThetaScale,
				phi = GlobalConfig.PhiScale,
				freq = GlobalConfig.FreqScale
			};
			gtbService.ResultsInsert(results, columns, scale);
			gtbService?.Close();
		}

		public string TestID { get; private set; } = string.Empty;

		// Stays at -1 until Initialized or Init sets it to 0; MoveToNextTestPoint relies on that
		// reset before the first call.
		public int TestPointPlace { get; private set; } = -1;

		// Filled by CreateSequences with LteSisoTestPoint items; Launch casts each returned point
		// back to that type.
		public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();

		// Handlers decide how errors are resolved. For continuable errors, a null answer or an
		// isOK answer stops the current operation, and any other answer means retry.
		public event Func<ExceptionArgs, ReturnInfo> TestException;

		// Raised on start, suspend, resume, emergency stop and at the end of Finish, each time
		// with the current Status, TestMode and TestID.
		public event Action<EndArgs> TestStatus;

		// Checks that a stored result record exists, that its file exists under the working
		// directory, and that the file has "template" metadata. Only then does it delegate to
		// Initialized, which creates new result files from the current activeModel. All three
		// failures return the same error code and message key.
		[Obsolete("废弃")]
		public ReturnInfo InitiAnewTest(string testID)
		{
			t_test_results t_test_results = AppService.TestResultsSelect(testID);
			if (t_test_results == null)
			{
				return new ReturnInfo(false, 400004, "trans0099", Array.Empty<object>());
			}
			string path = Path.Combine(Environment.CurrentDirectory, t_test_results.path, t_test_results.name);
			if (!File.Exists(path))
			{
				return new ReturnInfo(false, 400004, "trans0099", Array.Empty<object>());
			}
			ReturnInfo result;
			using (GtbService gtbService = new GtbService(path))
			{
				Meta meta = gtbService.MetaSelect().FirstOrDefault((Meta i) => i.name == "template");
				if (meta == null)
				{
					result = new ReturnInfo(false, 400004, "trans0099", Array.Empty<object>());
				}
				else
				{
					result = this.Initialized();
				}
			}
			return result;
		}

		// Returns the point at the current index and then advances it. With three points and index
		// 0, successive calls return items 0, 1 and 2, and then null once the index equals the
		// count.
		public ITestPoint MoveToNextTestPoint()
		{
			if (this.TestSequences.Count <= this.TestPointPlace)
			{
				return null;
			}
			List<ITestPoint> testSequences = this.TestSequences;
			int testPointPlace = this.TestPointPlace;
			this.TestPointPlace = testPointPlace + 1;
			return testSequences[testPointPlace];
		}

		// Derives TestMode and, for the "Load" pattern, requires the passive report file and sets
		// isRelevance. It then expands every condition of every enabled frequency point into one
		// test point. Points are appended, and the list is not cleared here, so each call adds
		// another full set. Any exception, such as a missing channel entry or a non-numeric
		// channel, is returned as a failed ReturnInfo.
		public ReturnInfo CreateSequences()
		{
			if (this.activeModel == null)
			{
				return new ReturnInfo(false, 0, "Template not initialization", Array.Empty<object>());
			}
			try
			{
				string id;
				if ((id = this.activeModel.id) != null && id == "002002001")
				{
					// Starts from Ideal and ORs in each name, compared in lower case. For example,
					// "TRP&TIS" yields Ideal | TRP | TIS.
					EnumModeType enumModeType = EnumModeType.Ideal;
					foreach (string text in this.activeModel.publicPart.testType.Split(new char[] { '&' }))
					{
						enumModeType |= Utils.CastEnumStrToLower<EnumModeType>(text.ToLower());
					}
					this.TestMode = enumModeType;
					if (this.activeModel.publicPart.keyActivePoints.patternResult == "Load")
					{
						if (!File.Exists(this.activeModel.publicPart.keyActivePoints.passiveReport))
						{
							return new ReturnInfo(false, 400004, "trans0099", Array.Empty<object>());
						}
						this.isRelevance = true;
					}
					if (this.activeModel.publicPart.keyActivePoints == null)
					{
						return new ReturnInfo(false, 300000, null, Array.Empty<object>());
					}
					// num counts enabled Tx points and num2 counts enabled Rx points, so the n-th
					// enabled Tx point takes txValue[n].chan and the n-th enabled Rx point takes
					// rxValue[n].chan. For example, with Tx on, Rx on, Tx off and Tx on, the Tx
					// channels are txValue[0] and txValue[1] and the Rx channel is rxValue[0].
					// Disabled points use up no slot.
					int num = 0;
					int num2 = 0;
					foreach (FreqPoint freqPoint in this.activeModel.publicPart.keyActivePoints.freqPoints)
					{
						if (freqPoint.isEnabled)
						{
							string chan = (freqPoint.direction == "Tx") ? this.activeModel.publicPart.band.txValue[num++].chan : this.activeModel.publicPart.band.rxValue[num2++].chan;
							using (List<PassivePointCondition>.Enumerator enumerator3 = freqPoint.conditions.GetEnumerator())
							{
								while (enumerator3.MoveNext())
								{
									PassivePointCondition condition = enumerator3.Current;
									LteSisoTestPoint testPoint = new LteSisoTestPoint();
									testPoint.channel = int.Parse(chan);
									testPoint.Freq = freqPoint.rb.Value;
									// Only when testType is exactly "TRP&TIS" are the RX input and
									// TX output ports swapped for Rx points; every other
									// combination uses the template ports as they are.
									if (this.activeModel.publicPart.testType == "TRP&TIS" && freqPoint.direction == "Rx")
									{
										testPoint.inputRX = this.activeModel.publicPart.rfOutputTX;
										testPoint.outputTX = this.activeModel.publicPart.rfInputRX;
									}
									else
									{
										testPoint.inputRX = this.activeModel.publicPart.rfInputRX;
										testPoint.outputTX = this.activeModel.publicPart.rfOutputTX;
									}
									// A measureCount of zero or less is raised to 1, so DataOutput
									// always takes at least one reading.
									testPoint.measureCount = ((this.activeModel.publicPart.keyActivePoints.measureCount > 0) ? this.activeModel.publicPart.keyActivePoints.measureCount : 1);
									testPoint.PhiTarget = condition.turntableAngle.Value;
									testPoint.ThetaTarget = condition.antennaAngle.Value;
									// Polarization is compared case-insensitively against "phi";
									// every other value, including an empty one, becomes Theta.
									testPoint.PolarTarget = ((condition.antennaPolarization.ToLower() == "phi") ? Polar.Phi : Polar.Theta);
									testPoint.testType = ((freqPoint.direction == "Tx") ? EnumModeType.TRP : EnumModeType.TIS);
									this.TestSequences.Add(testPoint);
								}
								continue;
							}
						}
					}
					// An empty sequence, for example when no frequency point is enabled, is
					// reported as a failure with code 300000.
					if (this.TestSequences.Count == 0)
					{
						return new ReturnInfo(false, 300000, null, Array.Empty<object>());
					}
					return new ReturnInfo(true, 0, null, Array.Empty<object>());
				}
				LogHelper.DebugSys("Template Error", LogDisplay.ConsoleOnly);
				return new ReturnInfo(false, 0, "template error in active createsequences", Array.Empty<object>());
			}
			catch (Exception ex)
			{
				return new ReturnInfo(false, 0, "createsequences error in active:" + ex.Message, Array.Empty<object>());
			}
		}

		// Parses the content twice: first generically, only to read its id, then as the CMW500 LTE
		// model. It repeats the TestMode and isRelevance derivation of CreateSequences so that
		// later checks can run from this method alone. Content with any other id is refused
		// without touching activeModel.
		public ReturnInfo CreateTemplate(string content)
		{
			this.templateContent = content;
			string id;
			if ((id = TemplateBase.CreatNewModel(content).id) != null && id == "002002001")
			{
				this.activeModel = LTERSCMW500DefaultModel.CreatNewModel(content);
				if (this.activeModel == null)
				{
					return new ReturnInfo(false, 0, "content error", Array.Empty<object>());
				}
				EnumModeType enumModeType = EnumModeType.Ideal;
				foreach (string text in this.activeModel.publicPart.testType.Split(new char[] { '&' }))
				{
					enumModeType |= Utils.CastEnumStrToLower<EnumModeType>(text.ToLower());
				}
				this.TestMode = enumModeType;
				if (this.activeModel.publicPart.keyActivePoints.patternResult == "Load")
				{
					if (!File.Exists(this.activeModel.publicPart.keyActivePoints.passiveReport))
					{
						return new ReturnInfo(false, 0, "trans0099", Array.Empty<object>());
					}
					this.isRelevance = true;
				}
				return new ReturnInfo(true, 0, null, Array.Empty<object>());
			}
			return new ReturnInfo(false, 0, "content is not active template content", Array.Empty<object>());
		}

		// Pushes every template setting to the meter in a fixed order, then turns the signal on
		// and tries to connect the DUT. Only the connect result is returned, and Init repeats this
		// whole method when it fails.
		private ReturnInfo InitCMW500Template()
		{
			ICmw500Lte cmw500LteFunction = FactoryDevice.Factory.GetCmw500LteFunction();
			string scheduleType = this.activeModel.publicPart.scheduleType;
			// Maps the two user-defined display names to the short codes "UDTT" and "UDCH"; any
			// other value, such as "RMC", is passed on unchanged.
			string text = this.activeModel.publicPart.scheduleType;
			if (!(text == "User defined TTI Based"))
			{
				if (text == "User defined Channels")
				{
					scheduleType = "UDCH";
				}
			}
			else
			{
				scheduleType = "UDTT";
			}
			ICmw500Lte icmw500Lte = cmw500LteFunction;
			int? value = this.activeModel.publicPart.expectedPower.value;
			// The integer expected power is widened to a nullable double so that a missing value
			// reaches the meter as null rather than 0.
			double? num = ((value != null) ? new double?((double)value.GetValueOrDefault()) : null);
			icmw500Lte.SetExpectedPower(num);
			ICmw500Lte icmw500Lte2 = cmw500LteFunction;
			double? num2 = this.activeModel.publicPart.searchPrecision;
			// A missing search precision falls back to a step of 0.1.
			icmw500Lte2.SetTXMinstep((num2 != null) ? num2.GetValueOrDefault() : 0.1);
			// Both cell powers are converted with FCP2EPRE using the band's bandwidth before they
			// are sent.
			cmw500LteFunction.SetPowerForConnect(Utils.FCP2EPRE((double)this.activeModel.publicPart.cellPowerForConnect.Value, (double)(int)this.activeModel.publicPart.band.bandwidth.Value));
			cmw500LteFunction.SetPowerForTest(Utils.FCP2EPRE((double)this.activeModel.publicPart.cellPowerForTest.Value, (double)(int)this.activeModel.publicPart.band.bandwidth.Value));
			cmw500LteFunction.SetENPMode(this.activeModel.publicPart.expectedPower.option);
			if (this.activeModel.publicPart.expectedPower.value != null)
			{
				cmw500LteFunction.SetENP((double)this.activeModel.publicPart.expectedPower.value.Value);
			}
			cmw500LteFunction.SetBand(this.activeModel.publicPart.band.duplexMode, this.activeModel.publicPart.band.bandNum, this.activeModel.publicPart.tddULDLConfiguration.ToString(), this.activeModel.publicPart.tddSpecialSubframeConfiguration.ToString());
			cmw500LteFunction.SetBandwidth((double)(int)this.activeModel.publicPart.band.bandwidth.Value);
			ICmw500Lte icmw500Lte3 = cmw500LteFunction;
			EnumModeType enumModeType = EnumModeType.TRP;
			value = this.activeModel.publicPart.pmaxForTRP;
			num = ((value != null) ? new double?((double)value.GetValueOrDefault()) : null);
			icmw500Lte3.SetPMax(enumModeType, num);
			ICmw500Lte icmw500Lte4 = cmw500LteFunction;
			EnumModeType enumModeType2 = EnumModeType.TIS;
			value = this.activeModel.publicPart.pmaxForTIS;
			num = ((value != null) ? new double?((double)value.GetValueOrDefault()) : null);
			icmw500Lte4.SetPMax(enumModeType2, num);
			cmw500LteFunction.SetUplinkMode(this.activeModel.publicPart.uplinkMode);
			cmw500LteFunction.SetScheduleType(scheduleType);
			cmw500LteFunction.SetMCC(this.activeModel.publicPart.mcc);
			cmw500LteFunction.SetMNC(this.activeModel.publicPart.mnc);
			cmw500LteFunction.SetAuthentication(new bool?(this.activeModel.publicPart.authentication));
			cmw500LteFunction.SetNasSecu(new bool?(this.activeModel.publicPart.nasSecurity));
			cmw500LteFunction.SetAsSecu(new bool?(this.activeModel.publicPart.asSecurity));
			cmw500LteFunction.SetMilenage(new bool?(this.activeModel.publicPart.milenage));
			cmw500LteFunction.SetOPCode(this.activeModel.publicPart.opc);
			cmw500LteFunction.SetAlgorithm(this.activeModel.publicPart.integrityAlgorithm);
			cmw500LteFunction.SetRandomNumber(this.activeModel.publicPart.randomNumber);
			cmw500LteFunction.SetASE(this.activeModel.publicPart.additionalSpectrumEmission);
			cmw500LteFunction.SetKeepRRC(new bool?(this.activeModel.publicPart.keepRRCConnectionEnabled));
			cmw500LteFunction.SetDLMACPad(new bool?(this.activeModel.publicPart.downlinkMACPaddingEnabled));
			// The three-argument port setting with the signaling unit is only sent when a unit is
			// configured; the two-port setting is always sent afterwards.
			if (!CommonFunction.IsNullOrWhiteSpace(this.activeModel.publicPart.signalingUnit))
			{
				cmw500LteFunction.SetPort(this.activeModel.publicPart.signalingUnit, this.activeModel.publicPart.rfInputRX, this.activeModel.publicPart.rfOutputTX);
			}
			cmw500LteFunction.SetChannelHandoverMode(this.activeModel.publicPart.channelHandoverMode);
			cmw500LteFunction.SetPort(this.activeModel.publicPart.rfInputRX, this.activeModel.publicPart.rfOutputTX);
			cmw500LteFunction.SetENPMargin(this.activeModel.publicPart.expectedPowerMargin);
			cmw500LteFunction.SetOFFSET_Tw(this.activeModel.publicPart.ulAttenuation);
			cmw500LteFunction.SetOFFSET_Rw(this.activeModel.publicPart.dlAttenuation);
			cmw500LteFunction.SetOLNP(this.activeModel.publicPart.openLoopNorminalPower);
			cmw500LteFunction.SetCLTP(this.activeModel.publicPart.closedLoopNorminalPower);
			cmw500LteFunction.TisIsBLER(this.activeModel.publicPart.eisBasedOn == "BLER");
			cmw500LteFunction.SetMeasEnv();
			this.TurnOnSignal();
			return this.ConnectDUT(null);
		}

		// Prepares the meter for one TRP reading: it sets the ports, configures scheduling for the
		// channel, selects the channel with the TRP flag true, and applies the TRP environment.
		// The returned value is always success, and DataOutput does not inspect it.
		private ReturnInfo SetCMW500TRPEnv(int channel, string inputRX, string outputTX)
		{
			ICmw500Lte cmw500LteFunction = FactoryDevice.Factory.GetCmw500LteFunction();
			cmw500LteFunction.SetPort(inputRX, outputTX);
			ReturnInfo returnInfo = this.SetTestSchedulyType(channel);
			cmw500LteFunction.SetChannel(channel, true);
			cmw500LteFunction.SetTRPEnv();
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}

		// Prepares the meter for one TIS reading, in the same order as the TRP setup but with the
		// channel flag false. Subframes for search may be null, and earlyDecision defaults to true
		// when unset.
		private ReturnInfo SetCMW500TISEnv(int channel, string inputRX, string outputTX)
		{
			ICmw500Lte cmw500LteFunction = FactoryDevice.Factory.GetCmw500LteFunction();
			cmw500LteFunction.SetPort(inputRX, outputTX);
			ReturnInfo returnInfo = this.SetTestSchedulyType(channel);
			cmw500LteFunction.SetChannel(channel, false);
			ICmw500Lte icmw500Lte = cmw500LteFunction;
			int? subframesForSearch = this.activeModel.publicPart.subframesForSearch;
			bool? earlyDecision = this.activeModel.publicPart.earlyDecision;
			icmw500Lte.SetTISEnv(subframesForSearch, (earlyDecision != null) ? earlyDecision.GetValueOrDefault() : true);
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}

		public ReturnInfo TurnOnSignal()
		{
			LogHelper.Test(LogLevel.Debug, "Turn ON Signal", LogDisplay.ConsoleOnly);
			return FactoryDevice.Factory.GetCmw500LteFunction().TurnOnSignal();
		}

		public ReturnInfo TurnOFFSignal()
		{
			LogHelper.Test(LogLevel.Debug, "Turn OFF Signal", LogDisplay.ConsoleOnly);
			return FactoryDevice.Factory.GetCmw500LteFunction().TurnOffSignal();
		}

		// The argument is not read. It asks the meter to connect the DUT, passing 60 to
		// ToConnectDUT. On failure the meter's text is appended to the returned message.
		public ReturnInfo ConnectDUT(object para)
		{
			string id;
			if ((id = this.activeModel.id) != null && id == "002002001")
			{
				LogHelper.Test(LogLevel.Debug, "Try to ConnectDUT", LogDisplay.ConsoleOnly);
				ICmw500Lte cmw500LteFunction = FactoryDevice.Factory.GetCmw500LteFunction();
				string text;
				ReturnInfo returnInfo = cmw500LteFunction.ToConnectDUT(out text, 60);
				if (returnInfo.isOK)
				{
					LogHelper.Test(LogLevel.Debug, "ConnectDUT Success", LogDisplay.ConsoleOnly);
					return new ReturnInfo(true, 0, null, Array.Empty<object>());
				}
				LogHelper.Test(LogLevel.Debug, "ConnectDUT Failing:" + text, LogDisplay.ConsoleOnly);
				returnInfo.message = "ConnectDUT Failing:" + text;
				return returnInfo;
			}
			return new ReturnInfo(false, 200000, "This template is not support!", Array.Empty<object>());
		}

		// For the supported template, releases the LTE function by disposing it through its
		// IConnect interface.
		public ReturnInfo DisconnectDUT()
		{
			string templateID = this.Template.GetTemplateID();
			if (templateID != null && templateID == "002002001")
			{
				((IConnect)FactoryDevice.Factory.GetCmw500LteFunction()).Dispose();
				return new ReturnInfo(true, 0, null, Array.Empty<object>());
			}
			return new ReturnInfo(false, 200000, "This template is not support!", Array.Empty<object>());
		}

		// Finds the position of the channel in rxValue first and, failing that, in txValue. That
		// single index is then used for both the uplink and downlink arrays, so tx and rx entries
		// must be paired by position. For example, if channel 300 equals rxValue[1].chan, the
		// uplink settings come from txValue[1].
		private ReturnInfo SetTestSchedulyType(int channel)
		{
			ICmw500Lte cmw500LteFunction = FactoryDevice.Factory.GetCmw500LteFunction();
			BandValue bandValue = this.activeModel.publicPart.band.rxValue.FirstOrDefault(delegate(BandValue i)
			{
				int num;
				return int.TryParse(i.chan, out num) && num == channel;
			});
			BandValue bandValue2 = this.activeModel.publicPart.band.txValue.FirstOrDefault(delegate(BandValue i)
			{
				int num;
				return int.TryParse(i.chan, out num) && num == channel;
			});
			if (bandValue == null && bandValue2 == null)
			{
				return new ReturnInfo(false, 400001, "trans0114", Array.Empty<object>());
			}
			int num2 = ((bandValue == null) ? this.activeModel.publicPart.band.txValue.ToList<BandValue>().IndexOf(bandValue2) : this.activeModel.publicPart.band.rxValue.ToList<BandValue>().IndexOf(bandValue));
			if (num2 < 0)
			{
				return new ReturnInfo(false, 400001, "trans0114", Array.Empty<object>());
			}
			string scheduleType = this.activeModel.publicPart.scheduleType;
			string text = this.activeModel.publicPart.scheduleType;
			if (!(text == "User defined TTI Based"))
			{
				if (text == "User defined Channels")
				{
					scheduleType = "UDCH";
				}
			}
			else
			{
				scheduleType = "UDTT";
			}
			string text2 = scheduleType;
			if (text2 == "UDCH")
			{
				// UDCH uses the fixed ulTBS1 and dlTBS1 values for the single uplink and downlink
				// allocation.
				cmw500LteFunction.SetUDCH("UL", this.activeModel.publicPart.band.txValue[num2].ulRBSize, this.activeModel.publicPart.band.txValue[num2].ulRBStart, this.activeModel.publicPart.ulModulation, this.activeModel.publicPart.ulTBS1.Value.ToString());
				cmw500LteFunction.SetUDCH("DL", this.activeModel.publicPart.band.rxValue[num2].dlRBSize, this.activeModel.publicPart.band.rxValue[num2].dlRBStart, this.activeModel.publicPart.dlModulation, this.activeModel.publicPart.dlTBS1.Value.ToString());
			}
			else if (text2 == "RMC")
			{
				ICmw500Lte icmw500Lte = cmw500LteFunction;
				string rbsize = this.activeModel.publicPart.band.rxValue[num2].dlRBSize;
				string dlrbstart = this.activeModel.publicPart.band.rxValue[num2].dlRBStart;
				string dlModulation = this.activeModel.publicPart.dlModulation;
				int? dlTBS = this.activeModel.publicPart.dlTBS;
				// For RMC a missing TBS falls back to 1, for both downlink and uplink.
				icmw500Lte.SetRMC_DL(rbsize, dlrbstart, dlModulation, ((dlTBS != null) ? dlTBS.GetValueOrDefault() : 1).ToString());
				ICmw500Lte icmw500Lte2 = cmw500LteFunction;
				string rbsize2 = this.activeModel.publicPart.band.txValue[num2].ulRBSize;
				string ulrbstart = this.activeModel.publicPart.band.txValue[num2].ulRBStart;
				string ulModulation = this.activeModel.publicPart.ulModulation;
				dlTBS = this.activeModel.publicPart.ulTBS;
				icmw500Lte2.SetRMC_UL(rbsize2, ulrbstart, ulModulation, ((dlTBS != null) ? dlTBS.GetValueOrDefault() : 1).ToString());
			}
			else if (text2 == "UDTT")
			{
				int i = 0;
				int j = 0;
				int num3 = 0;
				// UDTT configures ten subframes, 0 to 9. Subframe 0 uses the TBS0 values, subframe
				// 5 uses the TBS5 values, and all others use the plain TBS values. Each direction
				// is only set when its entry exists at this index and is enabled.
				while (num3 < 10)
				{
					if (num3 == 0)
					{
						i = this.activeModel.publicPart.ulTBS0.Value;
						j = this.activeModel.publicPart.dlTBS0.Value;
					}
					else if (num3 == 5)
					{
						i = this.activeModel.publicPart.ulTBS5.Value;
						j = this.activeModel.publicPart.dlTBS5.Value;
					}
					else
					{
						i = this.activeModel.publicPart.ulTBS.Value;
						j = this.activeModel.publicPart.dlTBS.Value;
					}
					if (this.activeModel.publicPart.band.rxValue.Length > num2 && this.activeModel.publicPart.band.rxValue[num2].isEnabled)
					{
						cmw500LteFunction.SetUDTT("DL1", num3.ToString(), this.activeModel.publicPart.band.rxValue[num2].dlRBSize, this.activeModel.publicPart.band.rxValue[num2].dlRBStart, this.activeModel.publicPart.dlModulation, j.ToString());
					}
					if (this.activeModel.publicPart.band.txValue.Length > num2 && this.activeModel.publicPart.band.txValue[num2].isEnabled)
					{
						cmw500LteFunction.SetUDTT("UL1", num3.ToString(), this.activeModel.publicPart.band.txValue[num2].ulRBSize, this.activeModel.publicPart.band.txValue[num2].ulRBStart, this.activeModel.publicPart.ulModulation, i.ToString());
					}
					num3++;
				}
			}
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}

		// Creates the result files through InitFile and, only if that succeeds, rewinds the point
		// index to 0.
		public ReturnInfo Initialized()
		{
			ReturnInfo returnInfo = this.InitFile();
			ReturnInfo result;
			if (!returnInfo.isOK)
			{
				result = returnInfo;
			}
			else
			{
				this.TestPointPlace = 0;
				result = new ReturnInfo(true, 0, null, Array.Empty<object>());
			}
			return result;
		}

		// New report ids are generated as 32-digit hexadecimal GUIDs with no hyphens before any
		// file is created. This ensures that the stored records and the RawData events share the
		// same ids. Any exception is returned as a failed ReturnInfo.
		public ReturnInfo InitFile()
		{
			ReturnInfo result;
			try
			{
				this.trpRepotID = Guid.NewGuid().ToString("N");
				this.tisReportID = Guid.NewGuid().ToString("N");
				result = this.InitTestProcess();
			}
			catch (Exception ex)
			{
				result = new ReturnInfo(false, 0, ex.Message, Array.Empty<object>());
			}
			return result;
		}

		// Looks up the task, its meter link, the meter and the function to name the output. The
		// base folder is Result/<function name>/<template id>_<yyyyMMddHHmmss>. Each result file
		// is named <template id>_<stamp>_TRP.gtb or _TIS.gtb and sits in a TRP or TIS subfolder.
		// Start and end time are both the start stamp and duration is "0" until EndTest updates
		// them.
		public ReturnInfo InitTestProcess()
		{
			t_task_items t_task_items = AppService.QueryTaskItembyId(this.TestID);
			this.testStartTime = DateTime.Now;
			string text = this.testStartTime.ToString("yyyyMMddHHmmss");
			t_func_meter_links f = AppService.QueryFuncMeterLink(t_task_items.func_meter_id);
			t_meters t_meters = AppService.QueryMeter(f.meter_id);
			t_functions t_functions = AppService.QueryFunction(f.function_id);
			this.testBasePath = Path.Combine(new string[]
			{
				"Result",
				t_functions.name,
				this.activeModel.id + "_" + text
			});
			GtbLteSisoMetaModel gtbLteSisoMetaModel;
			if (this.activeModel.id == "002002001")
			{
				gtbLteSisoMetaModel = new GtbLteSisoMetaModel();
				gtbLteSisoMetaModel.Instrument = t_meters.name;
				gtbLteSisoMetaModel.FunctionId = t_functions.id;
				gtbLteSisoMetaModel.FunctionName = t_functions.name;
				gtbLteSisoMetaModel.StartTime = TimeStampHelper.ConvertDateTimeInt(this.testStartTime).ToString();
				gtbLteSisoMetaModel.EndTime = TimeStampHelper.ConvertDateTimeInt(this.testStartTime).ToString();
				gtbLteSisoMetaModel.Duration = "0";
				gtbLteSisoMetaModel.Description = "";
				gtbLteSisoMetaModel.ResultScale = GlobalConfig.ResultScale;
				gtbLteSisoMetaModel.ThetaScale = GlobalConfig.ThetaScale;
				gtbLteSisoMetaModel.PhiScale = GlobalConfig.PhiScale;
				gtbLteSisoMetaModel.FreqScale = GlobalConfig.FreqScale;
				gtbLteSisoMetaModel.Template = this.templateContent;
				gtbLteSisoMetaModel.TemplateId = this.activeModel.id;
				gtbLteSisoMetaModel.TemplateTestType = this.activeModel.publicPart.testType;
				gtbLteSisoMetaModel.ModelName = GlobalConfig.DutModelName;
				gtbLteSisoMetaModel.ProjectName = GlobalConfig.DutProjectName;
				gtbLteSisoMetaModel.KeyValue = "";
				// For the "Load" pattern the passive report's template text is copied into the
				// metadata. The FileType set here is overwritten in InitGtbFile from isRelevance.
				if (this.activeModel.publicPart.keyActivePoints.patternResult == "Load")
				{
					using (GtbService gtbService = new GtbService(this.activeModel.publicPart.keyActivePoints.passiveReport))
					{
						gtbLteSisoMetaModel.ActiveRelevanceTemplate = gtbService.MetaSelect().Find((Meta p) => p.name == "template").value;
						gtbLteSisoMetaModel.FileType = GtbFileType.TIS;
					}
				}
				else
				{
					gtbLteSisoMetaModel.FileType = GtbFileType.TRP;
				}
				if (CommonFunction.JudgmentDataBit((int)this.TestMode, 2))
				{
					t_test_results value = new t_test_results
					{
						id = this.trpRepotID,
						name = this.activeModel.id + "_" + text + "_" + TrpValue.ToUpper() + ".gtb",
						func_meter_id = t_task_items.func_meter_id,
						path = Path.Combine(this.testBasePath, TrpValue.ToUpper()),
						state = 1,
						create_time = new DateTime?(this.testStartTime)
					};
					this.dicTestResults[TrpValue] = value;
					// The TRP and TIS entries share one metadata object. Because CreateFileInitGtb
					// writes the metadata immediately, the TRP file is written with "TRP" before
					// the TIS branch changes ActiveTestTarget.
					gtbLteSisoMetaModel.ActiveTestTarget = TrpValue.ToUpper();
					this.dicGtbMetaModel[TrpValue] = gtbLteSisoMetaModel;
					this.CreateFileInitGtb("TRP", this.dicTestResults[TrpValue], this.dicGtbMetaModel[TrpValue]);
				}
				if (CommonFunction.JudgmentDataBit((int)this.TestMode, 3))
				{
					t_test_results value = new t_test_results
					{
						id = this.tisReportID,
						name = this.activeModel.id + "_" + text + "_" + TisValue.ToUpper() + ".gtb",
						func_meter_id = t_task_items.func_meter_id,
						path = Path.Combine(this.testBasePath, TisValue.ToUpper()),
						state = 1,
						create_time = new DateTime?(this.testStartTime)
					};
					this.dicTestResults[TisValue] = value;
					gtbLteSisoMetaModel.ActiveTestTarget = TisValue.ToUpper();
					this.dicGtbMetaModel[TisValue] = gtbLteSisoMetaModel;
					this.CreateFileInitGtb("TIS", this.dicTestResults[TisValue], this.dicGtbMetaModel[TisValue]);
				}
			}
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}
		// Builds the absolute file path under the working directory and creates its folder. It
		// then starts the test log in the base folder, seeds the file from the template GTB with
		// the metadata, and opens a long-lived service for it in DBObj. fullPath is overwritten on
		// each call, so it holds the last file created.
		public void CreateFileInitGtb(string gtbSuffix, t_test_results testResults, GtbMetaModel gtbDataModel)
		{
			this.fullPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
			string directoryName = Path.GetDirectoryName(this.fullPath);
			if(!Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);
			LogHelper.CreateTestLog(this.testBasePath);
			this.InitGtbFile(this.fullPath, gtbDataModel);
			if (gtbSuffix == "TRP")
				this.DBObj[TrpValue] = new GtbService(this.fullPath);
			else
				this.DBObj[TisValue] = new GtbService(this.fullPath);
		}

		// Copies the passive report into the given folder under the working directory and records
		// a link from the result to that copy. The copy's creation time comes from a stored result
		// with the same file name; if none is found or its time does not parse, testStartTime is
		// used. The stored link path is relative.
		public void AttachPassiveResult(string relevaPath, string testResultsId)
		{
			string passiveReport = this.activeModel.publicPart.keyActivePoints.passiveReport;
			string text = Path.Combine(relevaPath, Path.GetFileName(passiveReport));
			string transPath = Path.Combine(Environment.CurrentDirectory, text);
			Directory.CreateDirectory(Path.GetDirectoryName(transPath));
			FileHelper.CopyFile(passiveReport, transPath);
			DateTime dateTime;
			if (!DateTime.TryParse(AppService.ResultTestsSelect().Find((t_test_results o) => o.name == Path.GetFileName(transPath))?.createTime, out dateTime))
			{
				dateTime = this.testStartTime;
			}
			t_result_links param = new t_result_links
			{
				id = Guid.NewGuid().ToString("N"),
				name = Path.GetFileName(transPath),
				result_id = testResultsId,
				type = 2,
				path = Path.GetDirectoryName(text),
				create_time = new DateTime?(dateTime)
			};
			AppService.ResultLinksInsert(param);
		}

		// Copies Component/test.gtb from the working directory to gtbPath and returns false if
		// that copy fails. Otherwise it replaces all metadata in the copy, setting FileType from
		// isRelevance.
		public bool InitGtbFile(string gtbPath, GtbMetaModel gtbMetaModel)
		{
			if (!FileHelper.CopyFile(Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb"), gtbPath))
			{
				return false;
			}
			using (GtbService gtbService = new GtbService(gtbPath))
			{
				gtbMetaModel.FileType = (this.isRelevance ? GtbFileType.TIS : GtbFileType.TRP);
				gtbService.MetaDeleteAll();
				gtbService.MetaInsert(gtbMetaModel.GetMeta());
			}
			return true;
		}

		// Checks all device connections first, then finds the meter for the current template. It
		// looks up that meter's configured address by device id and connects to it. Each missing
		// piece returns its own failure.
		public ReturnInfo CheckConnect()
		{
			ReturnInfo returnInfo = FactoryDevice.Factory.CheckAllDeviceConnect();
			ReturnInfo result;
			if (!returnInfo.isOK)
			{
				result = returnInfo;
			}
			else
			{
				IMeter meterWithTemplateID = FactoryDevice.Factory.GetMeterWithTemplateID(this.Template.GetTemplateID());
				if (meterWithTemplateID == null)
				{
					result = new ReturnInfo(false, 0, "trans0579", Array.Empty<object>());
				}
				else
				{
					MeterInfos meterInfos = CfgSetting.Setting.Equipment.meters.FirstOrDefault((MeterInfos i) => i.deviceInfo.ID == meterWithTemplateID.GetDeviceID());
					if (meterInfos == null)
					{
						result = new ReturnInfo(false, 903005, "Not found address where deviceID = " + meterWithTemplateID.GetDeviceID(), Array.Empty<object>());
					}
					else
					{
						result = meterWithTemplateID.Connect(meterInfos.deviceInfo.Addr, 0, null);
					}
				}
			}
			return result;
		}

		// Collects the rb frequency of each enabled point once per condition and removes
		// duplicates, then loads the matching path-loss list. The highest rb frequency must not
		// lie below the first loss entry, and the lowest must not lie above the last entry. For
		// example, points from 1900 to 2100 with losses starting at 2200 fail, because 2100 <
		// 2200. An empty loss list or another exception is returned as a failed ReturnInfo.
		public ReturnInfo CheckFile()
		{
			try
			{
				List<double> list = new List<double>();
				foreach (FreqPoint freqPoint in this.activeModel.publicPart.keyActivePoints.freqPoints)
				{
					if (freqPoint.isEnabled)
					{
						using (List<PassivePointCondition>.Enumerator enumerator2 = freqPoint.conditions.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								PassivePointCondition passivePointCondition = enumerator2.Current;
								list.Add(freqPoint.rb.Value);
							}
						}
					}
				}
				list = list.Distinct<double>().ToList<double>();
				double num;
				List<PathLoss> list2;
				ReturnInfo activeFuzzyFreqLoss = VnaLoss.GetActiveFuzzyFreqLoss(this.activeModel.id, this.TestMode, list, out list2, out num);
				if (!activeFuzzyFreqLoss.isOK)
				{
					return activeFuzzyFreqLoss;
				}
				this.pathLosse = list2;
				// After sorting rb in descending order, the first item holds the highest frequency
				// and the last item holds the lowest.
				double? num2 = this.activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending((FreqPoint p) => p.rb).FirstOrDefault<FreqPoint>().rb;
				double? num3 = this.activeModel.publicPart.keyActivePoints.freqPoints.OrderByDescending((FreqPoint p) => p.rb).LastOrDefault<FreqPoint>().rb;
				if (num2 < this.pathLosse.First<PathLoss>().freq || num3 > this.pathLosse.Last<PathLoss>().freq)
				{
					return new ReturnInfo(false, 300003, null, Array.Empty<object>());
				}
			}
			catch (Exception ex)
			{
				return new ReturnInfo(false, 0, ex.Message, Array.Empty<object>());
			}
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}

		public ReturnInfo CheckHardware()
		{
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}
		// Template validation consists of building the sequence; a failure here leaves TestMode
		// and possibly some points already set.
		public ReturnInfo CheckTemplate()
		{
			return this.CreateSequences();
		}

		// Runs the checks in a fixed order and stops at the first failure. CreateTemplate must
		// come first because every later check reads activeModel, and CheckFile needs the TestMode
		// set before it.
		public ReturnInfo TestCheck()
		{
			ReturnInfo returnInfo = this.CreateTemplate(this.templateContent);
			ReturnInfo result;
			if (!returnInfo.isOK)
			{
				result = returnInfo;
			}
			else
			{
				returnInfo = this.CheckConnect();
				if (!returnInfo.isOK)
				{
					result = returnInfo;
				}
				else
				{
					returnInfo = this.CheckTemplate();
					if (!returnInfo.isOK)
					{
						result = returnInfo;
					}
					else
					{
						returnInfo = this.CheckFile();
						if (!returnInfo.isOK)
						{
							result = returnInfo;
						}
						else
						{
							returnInfo = this.CheckHardware();
							if (!returnInfo.isOK)
							{
								result = returnInfo;
							}
							else
							{
								result = new ReturnInfo(true, 0, null, Array.Empty<object>());
							}
						}
					}
				}
			}
			return result;
		}

		public ReturnInfo ConnectAll()
		{
			ReturnInfo returnInfo = this.CheckConnect();
			if (!returnInfo.isOK)
			{
				return returnInfo;
			}
			LogHelper.Test(LogLevel.Information, "Complete ConnectAll", LogDisplay.ConsoleOnly);
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}

		// Disconnects every device. Any exception is logged, reported through TestException as
		// non-continuable, and returned with the error code derived from it.
		public ReturnInfo DisposeAll()
		{
			ReturnInfo result;
			try
			{
				LogHelper.Test(LogLevel.Information, "Start DisposeAll", LogDisplay.ConsoleOnly);
				ReturnInfo returnInfo = FactoryDevice.Factory.DisposeAllDeviceConnect();
				LogHelper.Test(LogLevel.Information, "Complete DisposeAll", LogDisplay.ConsoleOnly);
				result = returnInfo;
			}
			catch (Exception ex)
			{
                LogHelper.Test(LogLevel.Error, ex.ToString(), LogDisplay.ConsoleOnly);
				Func<ExceptionArgs, ReturnInfo> testException = this.TestException;
				if (testException != null)
				{
					testException(new ExceptionArgs(this.TestID, ex.Message, false, this.TestMode, CodeList.GetFunctionErrorCode(ex)));
				}
				result = new ReturnInfo(CodeList.GetFunctionErrorCode(ex), ex.Message, Array.Empty<object>());
			}
			return result;
		}

		// Saves the Status at entry and restores it at the end. It resets the position controller,
		// where a failure is only logged, then turns the signal off and releases all devices.
		// After that EndTest writes or removes results, key values are computed for each result
		// file that still exists, and TestStatus is raised. After a cancel, EndTest has deleted
		// the files, so no key values are computed.
		public ReturnInfo Finish()
		{
			TestStatus status = this.Status;
			LogHelper.Test(LogLevel.Information, "Start Finish", LogDisplay.ConsoleOnly);
			ReturnInfo returnInfo = FactoryDevice.Factory.GetPositionController().Restart(-1.0);
			if (!returnInfo.isOK)
			{
                LogHelper.Test(LogLevel.Warning, "Reset:" + returnInfo.message, LogDisplay.ConsoleOnly);
			}
			this.TurnOFFSignal();
			this.DisposeAll();
			ReturnInfo endRet = this.EndTest(status);
			if (!endRet.isOK)
			{
				LogHelper.Test(LogLevel.Error, "EndTest:" + endRet.message, LogDisplay.ConsoleOnly);
			}
			foreach (t_test_results testResults in this.dicTestResults.Values)
			{
				string resultPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
				if (File.Exists(resultPath))
				{
					List<IResultModel> list = new List<IResultModel>();
					GtbDataModel gtbObj = GtbDataFactory.CreateInstance(resultPath, false);
					using (GtbService gtbService = new GtbService(resultPath))
					{
						KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(gtbService, gtbObj, out list);
					}
				}
			}
			Action<EndArgs> testStatus = this.TestStatus;
			if (testStatus != null)
			{
				testStatus(new EndArgs(status, this.TestMode, this.TestID));
			}
			this.Status = status;
            LogHelper.Test(LogLevel.Information, "Complete Finish", LogDisplay.ConsoleOnly);
			return endRet;
		}
		// For Complete, it first updates timing metadata. For example, a start stamp of 1000 and
		// an end stamp of 1600 give a duration of 600. It then marks each result record with state
		// 2, stores it, and attaches the passive report when isRelevance is set. Path loss is
		// written while the services are still open, and the pattern writers then add the data and
		// close them. Cancel and Canceled delete records and folders. Every status, including the
		// ones not handled, ends with the test log shut down.
		private ReturnInfo EndTest(TestStatus status)
		{
			ReturnInfo endRet = new ReturnInfo(true);
			DateTime now = DateTime.Now;
			switch (status)
			{
			case TestState.Complete:
			{
				int num = TimeStampHelper.ConvertDateTimeInt(this.testStartTime);
				int num2 = TimeStampHelper.ConvertDateTimeInt(now);
				int duration = num2 - num;
				if (this.DBObj.ContainsKey(TrpValue))
				{
					GtbService gtbService = this.DBObj[TrpValue];
					if (gtbService != null)
					{
						// The last argument depends only on isRelevance and is the same for both
						// files.
						gtbService.MetaUpdate(num, num2, duration, this.isRelevance ? 8194 : 8193);
					}
				}
				if (this.DBObj.ContainsKey(TisValue))
				{
					GtbService gtbService2 = this.DBObj[TisValue];
					if (gtbService2 != null)
					{
						gtbService2.MetaUpdate(num, num2, duration, this.isRelevance ? 8194 : 8193);
					}
				}
				if (this.DBObj.ContainsKey(TrpValue) && this.DBObj[TrpValue] != null)
				{
					this.dicTestResults[TrpValue].state = 2;
					AppService.TestResultsInsert(this.dicTestResults[TrpValue]);
					if (this.isRelevance)
					{
						this.AttachPassiveResult(Path.Combine(this.testBasePath, TrpValue.ToUpper(), "passive"), this.dicTestResults[TrpValue].id);
					}
				}
				if (this.DBObj.ContainsKey(TisValue) && this.DBObj[TisValue] != null)
				{
					this.dicTestResults[TisValue].state = 2;
					AppService.TestResultsInsert(this.dicTestResults[TisValue]);
					if (this.isRelevance)
					{
						this.AttachPassiveResult(Path.Combine(this.testBasePath, TisValue.ToUpper(), "passive"), this.dicTestResults[TisValue].id);
					}
				}
				// This step must run before the data writers below, because WirteLoadResultData
				// and WirteResultData close the services that OnWritePathloss writes to.
				if (!this.OnWritePathloss().isOK)
				{
					endRet = new ReturnInfo(false, 0, "Write pathloss error", Array.Empty<object>());
				}
				// A patternResult other than "Load" or "None" writes no measurement rows, though
				// metadata, records and path loss are still written.
				if (this.activeModel.publicPart.keyActivePoints.patternResult == "Load")
				{
					if (this.DBObj.ContainsKey(TrpValue) && this.DBObj[TrpValue] != null)
					{
						this.WirteLoadResultData(this.DBObj[TrpValue], this.trpRets, EnumModeType.TRP);
					}
					if (this.DBObj.ContainsKey(TisValue) && this.DBObj[TisValue] != null)
					{
						this.WirteLoadResultData(this.DBObj[TisValue], this.tisRets, EnumModeType.TIS);
					}
				}
				else if (this.activeModel.publicPart.keyActivePoints.patternResult == "None")
				{
					if (this.DBObj.ContainsKey(TrpValue) && this.DBObj[TrpValue] != null)
					{
						this.WirteResultData(this.DBObj[TrpValue], this.trpRets);
					}
					if (this.DBObj.ContainsKey(TisValue) && this.DBObj[TisValue] != null)
					{
						this.WirteResultData(this.DBObj[TisValue], this.tisRets);
					}
				}
				break;
			}
			case TestState.Cancel:
			case TestState.Canceled:
				if (this.DBObj.ContainsKey(TrpValue) && this.DBObj[TrpValue] != null)
				{
					this.CancelTest(this.dicTestResults[TrpValue], this.DBObj[TrpValue]);
				}
				if (this.DBObj.ContainsKey(TisValue) && this.DBObj[TisValue] != null)
				{
					this.CancelTest(this.dicTestResults[TisValue], this.DBObj[TisValue]);
				}
				if(Directory.Exists(this.testBasePath)) FileHelper.DeleteDirectory(this.testBasePath);
				break;
			}
			LogHelper.ShutDownTestLog();
			return endRet;
		}

		// Removes the stored result record and its links, shuts the log, and closes the file's
		// service. It then deletes the parent of the record's folder; for a path of <base>/TRP
		// that parent is the whole base folder, so both TRP and TIS files go.
		public void CancelTest(t_test_results testResults, GtbService gtbService)
		{
			t_test_results t_test_results = AppService.ResultTestsSelect().Find((t_test_results p) => p.id == testResults.id);
			string path = Path.GetDirectoryName(Path.Combine(Environment.CurrentDirectory, testResults.path));
			AppService.TestResultsDelect(testResults.id);
			AppService.ResultLinksDelectWithResultID(testResults.id);
			LogHelper.ShutDownTestLog();
			gtbService.Close();
			if (Directory.Exists(path)) FileHelper.DeleteDirectory(path);
		}
		// Closes every open service and waits 2500 ms before deleting the base folder recursively,
		// so that the files are released first.
		public void DeleteTestFile()
		{
			LogHelper.ShutDownTestLog();
			foreach (GtbService gtbService in this.DBObj.Values)
			{
				gtbService?.Close();
			}
			CommonFunction.DoBusyWait(2500);
			if (Directory.Exists(this.testBasePath))
			{
				Directory.Delete(this.testBasePath, true);
			}
		}

		[Obsolete("有源测试不使用该属性")]
		public List<double> ThetaList { get; private set; }

		[Obsolete("有源测试不使用该属性")]
		public List<double> PhiList { get; private set; }
		// Retries meter initialization until it succeeds or the error handler decides otherwise.
		// With no handler it fails, an isOK answer means manual cancel, and any other answer
		// retries. A failed turntable reset is reported as non-continuable and returned at once.
		// Exceptions follow the same decision rule with code 200000. Only a full success rewinds
		// the point index to 0.
		public ReturnInfo Init()
		{
			ReturnInfo returnInfo = new ReturnInfo(false, 0, null, Array.Empty<object>());
			ReturnInfo result;
			while (true)
			{
				try
				{
					LogHelper.Test(LogLevel.Information, "Start IniMeter", LogDisplay.ConsoleOnly);
					returnInfo = this.InitCMW500Template();
					if (!returnInfo.isOK)
					{
						LogHelper.Test(LogLevel.Error, "IniLowerMachine:" + returnInfo.message, LogDisplay.ConsoleOnly);
						Func<ExceptionArgs, ReturnInfo> testException = this.TestException;
						ReturnInfo returnInfo2 = ((testException != null) ? testException(new ExceptionArgs(this.TestID, returnInfo.message, true, this.TestMode, returnInfo.errorCode)) : null);
						if (returnInfo2 == null)
						{
							LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.ConsoleOnly);
							result = new ReturnInfo(false, 0, "not exception procss", Array.Empty<object>());
							break;
						}
						if (returnInfo2.isOK)
						{
							result = new ReturnInfo(false, 0, "manual cancel", Array.Empty<object>());
							break;
						}
						continue;
					}
					LogHelper.Test(LogLevel.Information, "Complete IniMeter", LogDisplay.ConsoleOnly);
					LogHelper.Test(LogLevel.Information, "Start ResetPosition", LogDisplay.ConsoleOnly);
					returnInfo = FactoryDevice.Factory.GetPositionController().Restart(-1.0);
					returnInfo = FactoryDevice.Factory.GetTurntable().Reset();
					if (!returnInfo.isOK)
					{
						LogHelper.Test(LogLevel.Error, "Reset:" + returnInfo.message, LogDisplay.ConsoleOnly);
						Func<ExceptionArgs, ReturnInfo> testException2 = this.TestException;
						if (testException2 != null)
						{
                            testException2(new ExceptionArgs(this.TestID, returnInfo.message, false, this.TestMode, returnInfo.errorCode));
						}
						result = returnInfo;
						break;
					}
				}
				catch (Exception ex)
				{
					Func<ExceptionArgs, ReturnInfo> testException3 = this.TestException;
					ReturnInfo returnInfo3 = ((testException3 != null) ? testException3(new ExceptionArgs(this.TestID, ex.Message, true, this.TestMode, 200000)) : null);
					if (returnInfo3 == null)
					{
						LogHelper.Test(LogLevel.Error, "Test Error", LogDisplay.ConsoleOnly);
						result = new ReturnInfo(false, 0, ex.Message, Array.Empty<object>());
						break;
					}
					if (returnInfo3.isOK)
					{
						result = new ReturnInfo(false, 0, ex.Message, Array.Empty<object>());
						break;
					}
					continue;
				}
				this.TestPointPlace = 0;
				result = new ReturnInfo(true, 0, null, Array.Empty<object>());
				break;
			}
			return result;
		}

		// Connects all devices first and reports a failure as continuable. It then selects the
		// switch path: the TRP link is used only when TestMode equals TRP exactly. Any other
		// value, including a combined TRP and TIS mode, selects the TIS link.
		public ReturnInfo IniLowerMachine()
		{
			LogHelper.Test(LogLevel.Information, "Start IniLowerMachine", LogDisplay.ConsoleOnly);
			ReturnInfo returnInfo = this.ConnectAll();
			if (!returnInfo.isOK)
			{
				LogHelper.Test(LogLevel.Error, "ConnectAll:" + returnInfo.message, LogDisplay.ConsoleOnly);
				Func<ExceptionArgs, ReturnInfo> testException = this.TestException;
				if (testException != null)
				{
					testException(new ExceptionArgs(this.TestID, returnInfo.message, true, this.TestMode, returnInfo.errorCode));
				}
				return returnInfo;
			}
			if (this.TestMode == EnumModeType.TRP)
			{
				returnInfo = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TRP, 0.0);
			}
			else
			{
				returnInfo = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TIS, 0.0);
			}
			if (!returnInfo.isOK)
			{
				return returnInfo;
			}
			LogHelper.Test(LogLevel.Information, "Complete ResetPosition", LogDisplay.ConsoleOnly);
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}

		// Sets the polarization first, then moves the positioner. When the turntable's configured
		// direction is not 0 the turntable angle is mirrored, so a phi of 30 becomes 330. Theta is
		// passed through unchanged.
		private ReturnInfo PositioningMovement(LteSisoTestPoint testPoint)
		{
			ReturnInfo returnInfo = FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
			if (!returnInfo.isOK)
			{
				return returnInfo;
			}
			double num = 0.0;
			ControllerInfos controllerInfos = CfgSetting.Setting.Equipment.controllers.FirstOrDefault((ControllerInfos i) => i.deviceInfo.ID == FactoryDevice.Factory.GetTurntable().GetDeviceID());
			if (int.Parse(controllerInfos.extension.direction) == 0)
			{
				num = testPoint.PhiTarget;
			}
			else
			{
				num = 360.0 - testPoint.PhiTarget;
			}
			return FactoryDevice.Factory.GetPositionController().PositioningMovement(num, testPoint.ThetaTarget);
		}

		// Takes measureCount readings at one point, resetting the meter environment before each
		// one. It averages the readings and turns the average into a complex value. It then
		// derives the active result from the passive report and passes the final value to RawData
		// and to the result lists. Every failure returns isOK false, and Launch retries the point
		// unless the message is "Manually cancel".
		private ReturnInfo DataOutput(LteSisoTestPoint testPoint)
		{
			ReturnInfo returnInfo = new ReturnInfo(false, 0, null, Array.Empty<object>());
			LogHelper.Test(LogLevel.Information, string.Format("Start reading {0} data", testPoint.testType), LogDisplay.ConsoleOnly);
			List<double> list = new List<double>();
			List<double> list2 = new List<double>(testPoint.measureCount);
			for (int i = 0; i < testPoint.measureCount; i++)
			{
				if (testPoint.testType == EnumModeType.TIS)
				{
					this.SetCMW500TISEnv(testPoint.channel, testPoint.inputRX, testPoint.outputTX);
				}
				else
				{
					if (testPoint.testType != EnumModeType.TRP)
					{
						return new ReturnInfo(false, 0, "test type error", Array.Empty<object>());
					}
					this.SetCMW500TRPEnv(testPoint.channel, testPoint.inputRX, testPoint.outputTX);
				}
				double num2;
				// The BLER or throughput-loss threshold falls back to 5.0 when the template leaves
				// it empty.
				returnInfo = FactoryDevice.Factory.GetCmw500LteFunction().DataCapture(testPoint.testType, out num2, new object[] { this.activeModel.publicPart.blerOrThroughputLoss ?? 5.0 });
				if (testPoint.testType == EnumModeType.TIS)
				{
					// TIS readings are converted with EPRE2FCP using the band's bandwidth, or 10.0
					// when none is set.
					num2 = Utils.EPRE2FCP(num2, this.activeModel.publicPart.band.bandwidth ?? 10.0);
				}
				// list keeps the reading before attenuation for meterReading, while list2 gets the
				// corrected value. For example, a TRP reading of 10 with ulAttenuation 3 stores 7,
				// and a TIS reading gets dlAttenuation added instead.
				list.Add(num2);
				if (testPoint.testType != EnumModeType.TRP)
				{
					num2 += this.activeModel.publicPart.dlAttenuation.Value;
				}
				else
				{
					num2 -= this.activeModel.publicPart.ulAttenuation.Value;
				}
				if (!returnInfo.isOK)
				{
					// On a failed capture the loop stops, and that reading is in list but not in
					// list2.
					break;
				}
				if (!CommonFunction.IsNullOrWhiteSpace(returnInfo.message))
				{
					LogHelper.Test(LogLevel.Error, string.Format("MeterGetData({0}):{1} {{freq:{2},thetaTarger:{3}, phiTarger:{4}}}", new object[]
					{
						testPoint.testType,
						returnInfo.message,
						testPoint.channel,
						testPoint.ThetaTarget,
						testPoint.PhiTarget
					}), LogDisplay.ConsoleOnly);
				}
				list2.Add(num2);
			}
			if (!returnInfo.isOK)
			{
				// The handler's answer picks the outcome: non-null and isOK means "Manually
				// cancel", and anything else means "Continue", which Launch answers by retrying
				// the same point.
				ReturnInfo choose = this.TestErr(returnInfo.errorCode, string.Format("MeterGetData:{0} {{thetaTarger:{1}, phiTarger:{2}}}", returnInfo.message, testPoint.ThetaTarget, testPoint.PhiTarget));
				if (choose != null && choose.isOK)
				{
					return new ReturnInfo(false, 0, "Manually cancel", Array.Empty<object>());
				}
				return new ReturnInfo(false, 0, "Continue", Array.Empty<object>());
			}
			LogHelper.Test(LogLevel.Information, string.Format("Complete reading {0} data", testPoint.testType), LogDisplay.ConsoleOnly);
			double num3 = 0.0;
			double num4 = 0.0;
			// Only the average of the corrected readings is converted, with phase 0.0, into a
			// real/imaginary pair. An invalid real part ends the point with a null message, which
			// Launch retries.
			Utils.ChangeLogPhaseToComplex(ref num3, ref num4, list2.Average(), 0.0);
			if (CommonFunction.IsInvalidMeasuredResult(num3))
			{
				return new ReturnInfo(false, 0, null, Array.Empty<object>());
			}
			TestResultData testResultData = new TestResultData();
			testResultData.values = new List<double>();
			testResultData.freq = testPoint.Freq;
			testResultData.values.Add(num3);
			testResultData.values.Add(num4);
			testResultData.phiAngle = testPoint.PhiTarget;
			testResultData.thetaAngle = testPoint.ThetaTarget;
			testResultData.polar = testPoint.PolarTarget;
			// The template text is parsed again to find the frequency point whose rb equals the
			// point's Freq exactly; its passive frequency feeds the active result calculation.
			LTERSCMW500DefaultModel lterscmw500DefaultModel = TemplateBase.CreatNewModel(this.templateContent) as LTERSCMW500DefaultModel;
			FreqPoint freqPoint = lterscmw500DefaultModel.publicPart.keyActivePoints.freqPoints.Find((FreqPoint p) => p.rb.Value == testPoint.Freq);
			double num5 = freqPoint.passive.Value;
			ActiveResultModel activeResultModel = ActiveResultCalc.CalcActiveResult(new ActiveCalcParam
			{
				activeId = this.activeModel.id,
				passivePath = this.activeModel.publicPart.keyActivePoints.passiveReport,
				testValue = testResultData,
				type = testPoint.testType,
				passiveFreq = num5
			});
			// meterReading stores the average without attenuation, and meterAtt stores the
			// attenuation that was applied for this test type.
			activeResultModel.meterReading = list.Average();
			activeResultModel.meterAtt = ((testPoint.testType == EnumModeType.TRP) ? this.activeModel.publicPart.ulAttenuation.Value : this.activeModel.publicPart.dlAttenuation.Value);
			double num6 = 0.0;
			double num7 = 0.0;
			// The calculated testResult is converted again to a complex pair, and only valid
			// values reach RawData and the stored result lists.
			Utils.ChangeLogPhaseToComplex(ref num6, ref num7, activeResultModel.testResult, 0.0);
			if (CommonFunction.IsInvalidMeasuredResult(num6))
			{
				return new ReturnInfo(false, 0, null, Array.Empty<object>());
			}
			testResultData.values.Clear();
			testResultData.values.Add(num6);
			testResultData.values.Add(num7);
			this.OnRawData(testPoint, num6, num7);
			return this.OnSaveRawData(activeResultModel);
		}

		// Runs on the worker thread: it sets up the instruments and then measures points in order.
		// A failed move asks the handler; a null or isOK answer cancels, and otherwise the same
		// point is retried after 1 s. A failed reading is retried after 1 s unless it was a manual
		// cancel. Only a successful reading advances to the next point. Every exit path sets
		// Status and calls Finish.
		public ReturnInfo Launch()
		{
			ReturnInfo returnInfo;
			try
			{
				returnInfo = this.IniLowerMachine();
				if (!returnInfo.isOK)
				{
					this.Status = TestState.Canceled;
					this.Finish();
					return returnInfo;
				}
				returnInfo = this.Init();
				if (!returnInfo.isOK)
				{
					this.Status = TestState.Canceled;
					this.Finish();
					return returnInfo;
				}
				LteSisoTestPoint lteSisoTestPoint = this.MoveToNextTestPoint() as LteSisoTestPoint;
				while (lteSisoTestPoint != null)
				{
					if (!(returnInfo = this.PositioningMovement(lteSisoTestPoint)).isOK)
					{
					    ReturnInfo choose = this.TestErr(returnInfo.errorCode, "PositioningMovement:" + returnInfo.message);
					    if (choose == null || choose.isOK)
					    {
					        this.Status = TestState.Cancel;
					        this.Finish();
					        return returnInfo;
					    }
						CommonFunction.DoBusyWait(1000);
					}
					else if (!(returnInfo = this.DataOutput(lteSisoTestPoint)).isOK)
					{
						if (returnInfo.message == "Manually cancel")
						{
							this.Status = TestState.Cancel;
							this.Finish();
							return returnInfo;
						}
						CommonFunction.DoBusyWait(1000);
					}
					else
					{
						lteSisoTestPoint = this.MoveToNextTestPoint() as LteSisoTestPoint;
						CommonFunction.DoBusyWait(1000);
					}
				}
				this.Status = TestState.Complete;
				returnInfo = this.Finish();
			}
			catch (ThreadAbortException)
			{
                LogHelper.Test(LogLevel.Information, "Manually cancel the test", LogDisplay.GuiOnly);
				this.Status = TestState.Cancel;
				this.Finish();
				returnInfo = new ReturnInfo(true, 0, null, Array.Empty<object>());
			}
			catch (Exception ex)
			{
				LogHelper.Test(LogLevel.Error, ex.ToString(), LogDisplay.ConsoleOnly);
				this.OnTestException(ex.Message, false, CodeList.GetFunctionErrorCode(ex));
				// Unexpected errors end with Canceled. EndTest treats that the same as Cancel and
				// deletes the results.
				this.Status = TestState.Canceled;
				this.Finish();
				returnInfo = new ReturnInfo(false, CodeList.GetFunctionErrorCode(ex), ex.Message, Array.Empty<object>());
			}
			return returnInfo;
		}

		// Set when the template's patternResult is "Load". It drives the GTB FileType, the
		// metadata update value and whether the passive report is attached at the end.
		public bool isRelevance = false;

		// Sets Status to Start, resumes the suspended worker thread and announces the new state. A
		// missing worker or any thread error is returned as failure.
		public ReturnInfo Resume()
		{
			ReturnInfo result;
			try
			{
				if (this.testWorker == null)
				{
					result = new ReturnInfo(false, 0, null, Array.Empty<object>());
				}
				else
				{
					this.Status = TestState.Start;
					this.testWorker.Resume();
					LogHelper.Test(LogLevel.Information, "PrcessCtrl:Resume", LogDisplay.ConsoleOnly);
					Action<EndArgs> testStatus = this.TestStatus;
					if (testStatus != null)
					{
						testStatus(new EndArgs(this.Status, this.TestMode, this.TestID));
					}
					result = new ReturnInfo(true, 0, null, Array.Empty<object>());
				}
			}
			catch (Exception ex)
			{
				result = new ReturnInfo(false, 0, ex.Message, Array.Empty<object>());
			}
			return result;
		}

		// Tries up to 100 times to abort the worker, waiting 50 ms between attempts. If Abort
		// throws while the thread is suspended, the thread is resumed so the next attempt can
		// succeed. When the worker is no longer alive the loop does not run, num stays 100 and the
		// call reports success.
		public ReturnInfo Cancel()
		{
			ReturnInfo result;
			if (this.testWorker == null)
			{
				result = new ReturnInfo(false, 0, null, Array.Empty<object>());
			}
			else
			{
				int num = 100;
				while (this.testWorker.IsAlive && num-- > 0)
				{
					try
					{
						this.testWorker.Abort();
						break;
					}
					catch (ThreadAbortException)
					{
						break;
					}
					catch (Exception)
					{
						if ((this.testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
						{
							Thread thread = this.testWorker;
							if (thread != null)
							{
								thread.Resume();
							}
						}
					}
					CommonFunction.DoBusyWait(50);
				}
				if (num != 0)
				{
					LogHelper.Test(LogLevel.Information, "PrcessCtrl:Cancel", LogDisplay.ConsoleOnly);
					this.Status = TestState.Cancel;
				}
				result = new ReturnInfo(num != 0, 0, null, Array.Empty<object>());
			}
			return result;
		}

		// Status is set to Suspend before the thread is suspended. If suspending throws, the
		// status event is still raised with that value before failure is returned.
		public ReturnInfo Suspend()
		{
			ReturnInfo result;
			try
			{
				if (this.testWorker == null)
				{
					result = new ReturnInfo(false, 0, null, Array.Empty<object>());
				}
				else
				{
					this.Status = TestState.Suspend;
					Thread thread = this.testWorker;
					if (thread != null)
					{
						thread.Suspend();
					}
					LogHelper.Test(LogLevel.Information, "PrcessCtrl:Suspend", LogDisplay.ConsoleOnly);
					Action<EndArgs> testStatus = this.TestStatus;
					if (testStatus != null)
					{
						testStatus(new EndArgs(this.Status, this.TestMode, this.TestID));
					}
					result = new ReturnInfo(true, 0, null, Array.Empty<object>());
				}
			}
			catch (Exception ex)
			{
				Action<EndArgs> testStatus2 = this.TestStatus;
				if (testStatus2 != null)
				{
					testStatus2(new EndArgs(this.Status, this.TestMode, this.TestID));
				}
				result = new ReturnInfo(false, 0, ex.Message, Array.Empty<object>());
			}
			return result;
		}

		// Sets Status to Stop and keeps aborting the worker until it is no longer alive, with no
		// attempt limit. A suspended thread is resumed first, then the stop is announced.
		public ReturnInfo EmergencyStop()
		{
			if (this.testWorker == null)
			{
				return new ReturnInfo(false, 0, null, Array.Empty<object>());
			}
			this.Status = TestState.Stop;
			while (this.testWorker.IsAlive)
			{
				try
				{
					this.testWorker.Abort();
					break;
				}
				catch (ThreadAbortException)
				{
					break;
				}
				catch (Exception)
				{
					if ((this.testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
					{
                        LogHelper.Test(LogLevel.Information, "PrcessCtrl:EmergencyStop", LogDisplay.ConsoleOnly);
						Thread thread = this.testWorker;
						if (thread != null)
						{
							thread.Resume();
						}
					}
				}
				CommonFunction.DoBusyWait(50);
			}
			Action<EndArgs> testStatus = this.TestStatus;
			if (testStatus != null)
			{
				testStatus(new EndArgs(this.Status, this.TestMode, this.TestID));
			}
			return new ReturnInfo(true, 0, null, Array.Empty<object>());
		}

		// Starts at most one worker at a time. isWorkerRun is cleared in the thread's finally
		// block, so a new start is refused until Launch has returned. The thread is a background
		// thread, so it does not keep the process alive.
		public ReturnInfo StartTest()
		{
			ReturnInfo result;
			try
			{
				if (!this.isWorkerRun)
				{
					this.testStartTime = DateTime.Now;
					this.testWorker = new Thread(delegate ()
					{
						try { this.Launch(); } finally { this.isWorkerRun = false; }
					});
					this.testWorker.IsBackground = true;
					this.isWorkerRun = true;
					this.testWorker.Start();
					this.Status = TestState.Start;
					LogHelper.Test(LogLevel.Information, "PrcessCtrl:StartTest", LogDisplay.ConsoleOnly);
					Action<EndArgs> testStatus = this.TestStatus;
					if (testStatus != null)
					{
						testStatus(new EndArgs(this.Status, this.TestMode, this.TestID));
					}
					result = new ReturnInfo(true, 0, null, Array.Empty<object>());
				}
				else
				{
					result = new ReturnInfo(false, 0, "Test was start", Array.Empty<object>());
				}
			}
			catch (Exception ex)
			{
				result = new ReturnInfo(false, 0, ex.Message, Array.Empty<object>());
			}
			return result;
		}

		// Used as the dictionary key for the TRP entries and, in upper case, in result file and
		// folder names.
		public const string TrpValue = "trp";
		// Report ids are set in InitFile and used both as the stored result ids and in RawData
		// events.
		private string trpRepotID = "";
		private string tisReportID = "";

		public const string TisValue = "tis";

		// Result records keyed by TrpValue or TisValue. They are created in InitTestProcess and
		// stored or deleted in EndTest.
		private Dictionary<string, t_test_results> dicTestResults = new Dictionary<string, t_test_results>();

		// Both keys can point to the same metadata object, because InitTestProcess reuses one
		// instance.
		private Dictionary<string, GtbLteSisoMetaModel> dicGtbMetaModel = new Dictionary<string, GtbLteSisoMetaModel>();

		// Computed TRP results in measurement order; WirteResultData looks up powerRev and
		// matching rows here by rbFreq.
		private List<ActiveResultModel> trpRets = new List<ActiveResultModel>();

		private List<ActiveResultModel> tisRets = new List<ActiveResultModel>();
		// Holds the path of the most recently created result file.
		private string fullPath;
		// Relative base folder of the run, used for the log, passive copies and deletion on
		// cancel.
		private string testBasePath;

		public List<string> meterNames = new List<string>();

		// Kept so that TestCheck can reparse it and DataOutput can look up passive frequencies; it
		// is also written into the GTB metadata.
		private string templateContent = string.Empty;

		// Set only by CreateTemplate; nearly every method dereferences it.
		private LTERSCMW500DefaultModel activeModel = null;

		// Thread created in StartTest; Suspend, Resume, Cancel and EmergencyStop act on it
		// directly.
		private Thread testWorker;

		private bool isWorkerRun = false;
	}
}
