/*
 * Turns recognized speech into typed text. Initialize must run first: it supplies the config,
 * logger and handlers that ProcessRecognition uses, and it subscribes to the state changes that
 * drive the pause stopwatch. ProcessRecognition filters each text by keyword mode, BuildText adds
 * replacements, casing and pause-based punctuation, and TypeText sends the result out.
 * PreviousText, KeywordMatched, IsContinuation and lastInstance carry state between calls.
 */
using System;
using System.Windows.Threading;
using System.Linq;
using System.Text;

#region Using Directives

using Ixrelio.Common.Enums;
using Ixrelio.Common.Model;
using Jaldenex;

#endregion

internal class VoiceTypingController : LK
{
	#region Fields

	private th speechHandler;
	private ieA config;
	private Mx logger;
	/// <summary>
	/// Runs only between utterances, and its reading becomes the waiting time that BuildText turns
	/// into punctuation.
	/// </summary>
	private readonly System.Diagnostics.Stopwatch speechStopwatch = new System.Diagnostics.Stopwatch();
	/// <summary>
	/// Last BuildText output, reduced to "?" after a question. It starts empty, so the first call
	/// logs no previous paste.
	/// </summary>
	public string PreviousText = "";
	private IE lastInstance;
	private EQ requestHandler;
	private bool isContinuation;

	/// <summary>
	/// Once true, StripLeadingKeyword passes every sentence, and in this class only setting
	/// IsContinuation to true clears it.
	/// </summary>
	public bool KeywordMatched;

	#endregion

	#region Public Properties

	public bool IsContinuation
	{
		get
		{
			return this.isContinuation;
		}
		set
		{
			this.isContinuation = value;

			if ( value == true )
			{
				this.KeywordMatched = false;
			}
		}
	}

	#endregion

	internal void Initialize( th speechRecognitionHandler, ieA configManager, EQ requestHandler, Mx notificationsManager )
	{
		this.speechHandler = speechRecognitionHandler;
		this.logger = notificationsManager;
		this.config = configManager;
		this.requestHandler = requestHandler;
		this.speechHandler.gH += new EventHandler<PG>( OnRecognitionStateChanged );
	}

	/// <summary>
	/// Measures the pause: the stopwatch stops while speech is detected and runs otherwise, so
	/// the time spent speaking is not counted.
	/// </summary>
	private void OnRecognitionStateChanged( object sender, PG e )
	{
		switch ( e )
		{
			case PG.SpeechDetected:
				speechStopwatch.Stop();
				break;
			default:
				speechStopwatch.Start();
				break;
		}
	}

	public bool ProcessRecognition( string text, IE instance, bool addToQueueListIfCorrection = false )
	{
		// Read before the reset below, so it holds the pause that preceded this utterance.
		long waitingTime = speechStopwatch.ElapsedMilliseconds;
		this.logger.Ox( this.config.Recognition.RecognitionService.GetName() + " " + VI.wI( "_UnderstoodText" ) + ": <" + text + ">." , NotificationType.Information, Sx.Normal );

		if ( !this.config.Speech.IsVoiceDialingEnabled )
			return false;

		// Other modes skip keyword filtering, and a false from either check means nothing is
		// typed.
		switch ( (TextTypingMode)this.config.Speech.TextTypingMode )
		{
			case TextTypingMode.OneSentenceOnly:
				if ( !StripLeadingKeyword( ref text ) )
					return false;
				break;

			case TextTypingMode.Correction:
				if ( !MatchKeyword( ref text, instance ) )
					return false;
				break;
		}

		// The next pause is counted from this typing.
		this.speechStopwatch.Reset();
		this.speechStopwatch.Start();
		var processedText = BuildText( text, waitingTime );
		string details = string.IsNullOrWhiteSpace( processedText.Item2 ) ? "" : "(" + processedText.Item2 + ")";
		this.logger.Ox( VI.wI( "_TypingText" ) + ": \"" + processedText.Item1 + "\" " + details, NotificationType.Normal, Sx.Normal );
		this.TypeText( processedText.Item1 );
		return true;
	}

	public bool MatchKeyword( ref string text, IE instance )
	{
		if ( this.config.Speech.TypingKeywords.IsVoid() )
			return true;

		// Keywords are split on "/" and expanded by EDA.CG, and the first one that matches in any
		// of three forms decides the result.
		foreach ( var keyword in config.Speech.TypingKeywords.Split( new[] { "/" } ).SelectMany( EDA.CG ) )
		{
			// The bare keyword retypes the stored instance's text, unless no instance is stored or
			// it has expired.
			if ( text.Equals( keyword, StringComparison.OrdinalIgnoreCase ) )
			{
				if ( this.lastInstance == null || this.lastInstance.IsExpired )
					return false;

				text = lastInstance.Text;
				return true;
			}

			// Replace drops every occurrence of " keyword": with keyword "go", "send it go" is
			// typed as "send it".
			if ( text.EndsWith( " " + keyword, StringComparison.OrdinalIgnoreCase ) )
			{
				text = text.Replace( " " + keyword, "" );
				return true;
			}


			// The keyword plus one character types the previous live instance's text, stores the
			// new instance, and later sets the stored instance's text to that character through
			// the dispatcher.
			if ( text.StartsWith( keyword, StringComparison.OrdinalIgnoreCase )
				&& text.Length == keyword.Length + 1 )
			{
				if ( this.lastInstance == null || this.lastInstance.IsExpired )
					return false;

				string savedText = this.lastInstance.Text;
				// Copied to a local because a ref parameter cannot be captured by the lambda.
				string spokenText = text;
				this.lastInstance = instance;
				CkA.VkA( () => this.lastInstance.Text = spokenText.Substring( keyword.Length ), DispatcherPriority.Normal );
				
				this.lastInstance.mE += 5;
				text = savedText;

				return true;
			}
		}

		// Unconfirmed text is kept for a later bare keyword instead of being typed now.
		this.lastInstance = instance;
		this.lastInstance.mE += 5;
		return false;
	}

	public bool StripLeadingKeyword( ref string text )
	{
		// After the keyword has been heard once, sentences pass unchanged.
		if ( this.config.Speech.TypingKeywords.IsVoid() || this.KeywordMatched == true )
			return true;

		foreach ( var keyword in this.config.Speech.TypingKeywords.Split( new[] { "/" } ) )
		{
			if ( text.Equals( keyword, StringComparison.OrdinalIgnoreCase ) )
			{
				KeywordMatched = true;
				return false;
			}

			// With keyword "type", "type hello there" becomes "hello there".
			if ( text.StartsWith( keyword + " ", StringComparison.OrdinalIgnoreCase ) )
			{
				text = text.Substring( keyword.Length + 1 );
				KeywordMatched = true;
				return true;
			}

			if ( text.StartsWith( keyword, StringComparison.OrdinalIgnoreCase )
				&& text.Length == keyword.Length + 1 )
			{
				text = text.Substring( keyword.Length );
				KeywordMatched = true;
				return true;
			}
		}

		this.logger.Ox( VI.wI( "_TextNotStartsWithKeyword" ) + " " + this.config.Speech.TypingKeywords, NotificationType.Warning, Sx.Normal );
		return false;
	}

	public void TypeText( string text )
	{
		this.requestHandler.GQ( text.Length );
		this.IsContinuation = false;

		// The keyboard-input setting chooses between Zs.beg and siA.WcA for delivery.
		if ( this.config.User.IsKeyboardInputEnabled )
			Zs.beg( text );
		else
			siA.WcA( text );
	}

	#region Private Method

	/// <summary>
	/// Returns the text to type and a comma-separated log description. On an exception it logs and
	/// returns the text as changed so far, with no description.
	/// </summary>
	internal Tuple<string, string> BuildText( string text, long waitingTime )
	{
		var processedText = text;

		try
		{
			StringBuilder descriptionBuilder = new StringBuilder( 100 );

			if ( !string.IsNullOrWhiteSpace( PreviousText ) )
				UI.vI( descriptionBuilder, new[] { VI.wI( "_PreviousPaste" ), ": \"", PreviousText, "\"" } );

			AppendDetails( descriptionBuilder, VI.wI( "_WaitingTime" ) + ": " + waitingTime + " " + VI.wI( "_Ms" ) );

			// Only the first enabled rule whose Word equals the text exactly, case-sensitive,
			// replaces it.
			foreach ( var item in config.Data.Packs.Where( l => l.IsEnabled ).SelectMany( l => l.Rules ).Where( l => string.Equals( l.Word, processedText ) ) )
			{
				processedText = item.Replacement;
				break;
			}

			double number;
			// Numbers bypass all casing and punctuation: "1 000,5" parses as 1000.5 and is typed
			// as "1000,5" with spaces removed, leaving PreviousText unchanged and dropping the
			// description.
			if ( double.TryParse( processedText.Replace( ' '.ToString(), "" ).Replace( ','.ToString(), '.'.ToString() ), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out number ) )
				return new Tuple<string, string>( processedText.Replace( ' '.ToString(), "" ), "" );

			bool headerWasModufied = false;

			if ( processedText.Length > 1 )
			{
				// The first character is capitalized after a pause of 2000 ms or more with
				// automatic orthography, or when aem.cgk holds for PreviousText and aem.cgl does
				// not; otherwise it is lowercased.
				if ( ( this.config.TextTyping.IsAutomaticOrphographyEnabled && waitingTime >= 2000 ) || ( aem.cgk( PreviousText ) && !aem.cgl( PreviousText ) ) )
				{
					AppendDetails( descriptionBuilder, VI.wI( "_TypingUpperFirstChar" ) );
					processedText = char.ToUpper( processedText[0] ) + processedText.Substring( 1 );
				}
				else
				{
					processedText = char.ToLower( processedText[0] ) + processedText.Substring( 1 );
				}

				if ( this.IsContinuation == false && aem.cgn( this.PreviousText ) && aem.cgm( processedText ) && this.config.TextTyping.IsAutomaticOrphographyEnabled == true )
				{
					// With automatic orthography, aem.cgn true for PreviousText and aem.cgm true
					// for this text, a 1200 ms pause gives ", hello" and a 2500 ms pause gives ".
					// Hello"; a pause under 500 ms adds nothing.
					if ( waitingTime >= 500 && waitingTime < 2000 )
					{
						AppendDetails( descriptionBuilder, VI.wI( "_ComaWaitTime" ) );
						headerWasModufied = true;
						processedText = ", " + processedText;
					}
					else if ( waitingTime >= 2000 )
					{
						AppendDetails( descriptionBuilder, VI.wI( "_DotWaitTime" ) );
						headerWasModufied = true;
						processedText = ". " + char.ToUpper( processedText[0] ) + processedText.Substring( 1 );
					}
				}
			}

			// Runs for single characters too, but not when a comma or period prefix was added.
			if ( this.IsContinuation == false && aem.cgm( processedText ) && !headerWasModufied )
			{
				AppendDetails( descriptionBuilder, VI.wI( "_SpaceBeforeSeparator" ) );
				processedText = " " + processedText;
			}

			// Upper case wins if both force options are set.
			if ( this.config.TextTyping.IsForceUpperCase == true )
				processedText = processedText.ToUpper();
			else if ( this.config.TextTyping.IsForceLowerCase == true )
				processedText = processedText.ToLower();
				
			this.PreviousText = processedText;

			if ( this.PreviousText.EndsWith( "?" ) )
				this.PreviousText = "?";

			return new Tuple<string, string>( processedText, descriptionBuilder.ToString() );
		}
		catch ( Exception ex )
		{
			this.logger.Ox( ex, Sx.Normal );
			return new Tuple<string, string>( processedText, "" );
		}
	}

	private void AppendDetails( StringBuilder builder, params string[] elements )
	{
		// Separators go only between entries, so the first entry gets no leading comma.
		if ( builder.Length > 0 )
			builder.Append( ", " );

		foreach ( var element in elements )
			builder.Append( element );
	}
	#endregion
}
