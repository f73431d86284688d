/*
 * Runs a voice-clip recording screen: it shows a random prompt sentence in the chosen language,
 * records one take to a temporary file, checks its length and loudness, plays it back on request
 * and passes it on to a confirmation screen. All displayed state lives on the view controller in
 * vc (isRecording, recordedURL, isPlayingBack, didDetectVoice and the timing fields); each handler
 * changes those fields and then calls vc.updateUI. onRecordTapped is the central entry point: with
 * no take yet it starts or stops recording, and with a take it toggles playback. The microphone
 * claim on the shared audio observer is taken before recording and released on failure, on
 * teardown and when moving to confirmation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acheron;

namespace IxvoTia
{
    /// <summary>
    /// Has no lifecycle of its own: the owning screen sets vc and forwards taps to the on...Tapped
    /// methods, and tearDown must run when the screen goes away so the recorder, player, timer and
    /// microphone claim are all let go.
    /// </summary>
    public class RecordVoiceController
    {
        /// <summary>
        /// Back-reference to the screen whose fields this class reads and writes. Almost every
        /// method checks it for null first, and the async methods check it again after each await,
        /// because it can be null by the time the awaited work finishes.
        /// </summary>
        public RecordVoiceViewController vc;
        /// <summary>
        /// The recorder for the take in progress; null whenever nothing is recording. stopRecording
        /// clears it before stopping, and startRecording compares it with its local recorder after
        /// the await to find out whether the take was stopped or replaced while it was starting.
        /// </summary>
        private AudioRecorder audioRecorder;
        /// <summary>
        /// Player for the finished take. It is created on each playback tap and dropped by
        /// stopPlayback; finishing on its own does not clear this field.
        /// </summary>
        private AudioPlayer audioPlayer;
        /// <summary>
        /// Ticks every 0.1 seconds while a take is recording, to sample level and elapsed time;
        /// null at all other times.
        /// </summary>
        private AETimer recordingTimer;
        /// <summary>
        /// Highest sampled level of the current take, in the same units as averagePower. It starts
        /// at -160 as a floor below any real reading and is reset to that at the start of each
        /// take, so one take's peak never carries over into the next.
        /// </summary>
        private double peakPower = -160;

        // Peak power above this counts as detected voice
        private const double voiceThreshold = -40.0;

        /// <summary>
        /// Prompt sentences keyed by the language name held in vc.selectedLanguage. The key must
        /// match that string exactly, otherwise updatePromptSentence falls back to the "English"
        /// array. Adding a language only needs a new entry here with a non-empty array, since the
        /// picker indexes by the array's own length.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, string[]> translatedSentences = new System.Collections.Generic.Dictionary<string, string[]>
        {
            ["Arabic"] = new[] {
                "أنا متحمس جداً لأن ميترا ستستخدم صوتي الخاص. لا أستطيع الانتظار لسماع كيف سيبدو!",
                "أحب ميترا كثيراً لدرجة أنني أريد استخدام صوتي الخاص معها.",
                "واو، ميترا رائعة جداً. لا أستطيع الانتظار لأخبر جميع أصدقائي عنها!",
                "ميترا هي أفضل مساعد على الإطلاق. لا أستطيع الانتظار لعدم الاتصال بخدمة العملاء مرة أخرى!",
                "تسجيل صوتي مع ميترا سهل جداً — لنبدأ!",
                "مشاركة صوتي مع ميترا تبدو كالسحر تقريباً.",
                "لا أستطيع الانتظار لسماع ميترا تتحدث مثلي تماماً.",
                "هذا المقطع القصير سيساعد ميترا على أن تصبح أكثر شخصية.",
                "ميترا بالإضافة إلى صوتي هو مزيج لا يُهزم!",
                "إعطاء ميترا صوتي هو الخطوة التالية نحو الكمال."
            },
            ["Bengali"] = new[] {
                "আমি খুব উত্তেজিত যে মিত্রা আমার নিজের কণ্ঠ ব্যবহার করবে। এটা কেমন শোনাবে তা শুনতে অপেক্ষা করতে পারছি না!",
                "আমি মিত্রাকে এতটাই ভালোবাসি যে আমি এর সাথে আমার নিজের কণ্ঠ ব্যবহার করতে চাই।",
                "বাহ, মিত্রা এত দারুণ। আমার সব বন্ধুদের এটা বলতে অপেক্ষা করতে পারছি না!",
                "মিত্রা এখন পর্যন্ত সেরা সহকারী। আর কখনো কাস্টমার সার্ভিসে কল করতে হবে না!",
                "মিত্রার সাথে আমার কণ্ঠ রেকর্ড করা খুবই সহজ — চলো শুরু করি!",
                "মিত্রার সাথে আমার কণ্ঠ শেয়ার করা প্রায় জাদুর মতো মনে হয়।",
                "মিত্রাকে আমার মতো শুনতে অপেক্ষা করতে পারছি না।",
                "এই ছোট ক্লিপটি মিত্রাকে আরও ব্যক্তিগত করতে সাহায্য করবে।",
                "মিত্রা প্লাস আমার কণ্ঠ একটি অপরাজেয় কম্বো!",
                "মিত্রাকে আমার কণ্ঠ দেওয়া পরিপূর্ণতার দিকে পরবর্তী পদক্ষেপ।"
            },
            ["Bulgarian"] = new[] {
                "Толкова съм развълнуван, че Митра ще използва собствения ми глас. Нямам търпение да чуя как звучи!",
                "Обичам Митра толкова много, че искам да използвам собствения си глас с нея.",
                "Уау, Митра е толкова страхотна. Нямам търпение да кажа на всички мои приятели за нея!",
                "Митра е най-добрият асистент досега. Нямам търпение никога повече да не се обаждам на обслужване на клиенти!",
                "Записването на гласа ми с Митра е лесно — да започваме!",
                "Споделянето на гласа ми с Митра е почти като магия.",
                "Нямам търпение да чуя Митра да звучи точно като мен.",
                "Този кратък клип ще помогне на Митра да стане още по-лична.",
                "Митра плюс моят глас е непобедима комбинация!",
                "Даването на гласа ми на Митра е следващата стъпка към съвършенството."
            },
            ["Chinese"] = new[] {
                "我超级兴奋Mitra能用我自己的声音。我迫不及待想听听它是什么感觉！",
                "我太喜欢Mitra了，我想用我自己的声音来使用它。",
                "哇，Mitra太酷了。我迫不及待要告诉我所有的朋友！",
                "Mitra是有史以来最好的助手。我再也不用打客服电话了！",
                "用Mitra录制我的声音非常简单——让我们开始吧！",
                "与Mitra分享我的声音感觉就像魔法一样。",
                "迫不及待想听到Mitra听起来就像我一样。",
                "这个短片将帮助Mitra变得更加个性化。",
                "Mitra加上我的声音是无敌的组合！",
                "把我的声音给Mitra是迈向完美的下一步。"
            },
            ["Croatian"] = new[] {
                "Tako sam uzbuđen što će Mitra koristiti moj vlastiti glas. Jedva čekam čuti kako zvuči!",
                "Toliko volim Mitru da želim koristiti svoj vlastiti glas s njom.",
                "Vau, Mitra je tako cool. Jedva čekam reći svim svojim prijateljima o njoj!",
                "Mitra je najbolji asistent ikad. Jedva čekam da više nikad ne moram zvati korisničku službu!",
                "Snimanje mog glasa s Mitrom je jednostavno — krenimo!",
                "Dijeljenje mog glasa s Mitrom djeluje gotovo kao magija.",
                "Jedva čekam čuti Mitru kako zvuči baš kao ja.",
                "Ovaj kratki isječak pomoći će Mitri da postane još osobnija.",
                "Mitra plus moj glas je nenadmašna kombinacija!",
                "Davanje mog glasa Mitri je sljedeći korak prema savršenstvu."
            },
            ["Czech"] = new[] {
                "Jsem tak nadšený, že Mitra bude používat můj vlastní hlas. Nemůžu se dočkat, až uslyším, jak to zní!",
                "Miluju Mitru tolik, že chci používat svůj vlastní hlas.",
                "Páni, Mitra je tak skvělá. Nemůžu se dočkat, až to řeknu všem svým přátelům!",
                "Mitra je nejlepší asistent vůbec. Nemůžu se dočkat, až už nikdy nebudu muset volat zákaznickou podporu!",
                "Nahrávání mého hlasu s Mitrou je hračka — pojďme na to!",
                "Sdílení mého hlasu s Mitrou je skoro jako kouzlo.",
                "Nemůžu se dočkat, až uslyším Mitru znít přesně jako já.",
                "Tento krátký klip pomůže Mitře být ještě osobnější.",
                "Mitra plus můj hlas je neporazitelná kombinace!",
                "Dát Mitře můj hlas je další krok k dokonalosti."
            },
            ["Danish"] = new[] {
                "Jeg er super begejstret for at Mitra vil bruge min egen stemme. Jeg kan ikke vente med at høre, hvordan det lyder!",
                "Jeg elsker Mitra så meget, at jeg vil bruge min egen stemme med den.",
                "Wow, Mitra er så cool. Jeg kan ikke vente med at fortælle alle mine venner om det!",
                "Mitra er den bedste assistent nogensinde. Jeg kan ikke vente med aldrig at skulle ringe til kundeservice igen!",
                "At optage min stemme med Mitra er en leg — lad os komme i gang!",
                "At dele min stemme med Mitra føles næsten som magi.",
                "Kan ikke vente med at høre Mitra lyde ligesom mig.",
                "Dette korte klip vil hjælpe Mitra med at blive endnu mere personlig.",
                "Mitra plus min stemme er en uovervindelig kombination!",
                "At give Mitra min stemme er det næste skridt mod perfektion."
            },
            ["Dutch"] = new[] {
                "Ik ben super enthousiast dat Mitra mijn eigen stem gaat gebruiken. Ik kan niet wachten om te horen hoe het klinkt!",
                "Ik hou zoveel van Mitra dat ik mijn eigen stem ermee wil gebruiken.",
                "Wauw, Mitra is zo cool. Ik kan niet wachten om al mijn vrienden erover te vertellen!",
                "Mitra is de beste assistent ooit. Ik kan niet wachten om nooit meer de klantenservice te hoeven bellen!",
                "Mijn stem opnemen met Mitra is een fluitje van een cent — laten we beginnen!",
                "Mijn stem delen met Mitra voelt bijna als magie.",
                "Kan niet wachten om Mitra precies als mij te horen klinken.",
                "Deze korte clip zal Mitra nog persoonlijker maken.",
                "Mitra plus mijn stem is een onverslaanbare combo!",
                "Mitra mijn stem geven is de volgende stap naar perfectie."
            },
            ["English"] = new[] {
                "I'm super excited for Mitra to use my own voice. I can't wait to hear how it sounds!",
                "I love Mitra so much that I want to use my own voice with it.",
                "Wow, Mitra is so cool. I can't wait to tell all my friends about it!",
                "Mitra is the best assistant ever. I can't wait to never call customer service again!",
                "Recording my voice with Mitra is a breeze — let's get started!",
                "Sharing my voice with Mitra feels almost like magic.",
                "Can't wait to hear Mitra sound just like me.",
                "This short clip will help Mitra become even more personal.",
                "Mitra plus my voice is an unbeatable combo!",
                "Giving Mitra my voice is the next step toward perfection."
            },
            ["Finnish"] = new[] {
                "Olen todella innoissani, että Mitra käyttää omaa ääntäni. En malta odottaa, miltä se kuulostaa!",
                "Rakastan Mitraa niin paljon, että haluan käyttää omaa ääntäni sen kanssa.",
                "Vau, Mitra on niin siisti. En malta odottaa, että kerron kaikille ystävilleni siitä!",
                "Mitra on paras avustaja ikinä. En malta odottaa, etten joudu enää koskaan soittamaan asiakaspalveluun!",
                "Ääneni tallentaminen Mitran kanssa on helppoa — aloitetaan!",
                "Ääneni jakaminen Mitran kanssa tuntuu melkein taikuudelta.",
                "En malta odottaa, että kuulen Mitran kuulostavan juuri minulta.",
                "Tämä lyhyt klippi auttaa Mitraa tulemaan entistä henkilökohtaisemmaksi.",
                "Mitra plus minun ääneni on voittamaton yhdistelmä!",
                "Ääneni antaminen Mitralle on seuraava askel kohti täydellisyyttä."
            },
            ["French"] = new[] {
                "Je suis super excité que Mitra utilise ma propre voix. J'ai hâte d'entendre comment ça sonne!",
                "J'aime tellement Mitra que je veux utiliser ma propre voix avec elle.",
                "Wow, Mitra est tellement cool. J'ai hâte de le dire à tous mes amis!",
                "Mitra est le meilleur assistant de tous les temps. J'ai hâte de ne plus jamais appeler le service client!",
                "Enregistrer ma voix avec Mitra est un jeu d'enfant — commençons!",
                "Partager ma voix avec Mitra semble presque magique.",
                "J'ai hâte d'entendre Mitra sonner exactement comme moi.",
                "Ce court extrait aidera Mitra à devenir encore plus personnelle.",
                "Mitra plus ma voix est une combinaison imbattable!",
                "Donner ma voix à Mitra est la prochaine étape vers la perfection."
            },
            ["Georgian"] = new[] {
                "ძალიან აღფრთოვანებული ვარ, რომ მიტრა ჩემს ხმას გამოიყენებს. ვერ ვიცდი, რომ მოვისმინო როგორ ჟღერს!",
                "მიტრა იმდენად მიყვარს, რომ მინდა ჩემი საკუთარი ხმა გამოვიყენო მასთან.",
                "ვაუ, მიტრა ძალიან მაგარია. ვერ ვიცდი, რომ ყველა მეგობარს ვუთხრა!",
                "მიტრა საუკეთესო ასისტენტია. ვერ ვიცდი, რომ აღარასდროს დავურეკო მომხმარებელთა სერვისს!",
                "ჩემი ხმის ჩაწერა მიტრასთან ძალიან მარტივია — დავიწყოთ!",
                "ჩემი ხმის გაზიარება მიტრასთან თითქმის ჯადოსნურად გრძნობს.",
                "ვერ ვიცდი, რომ მოვისმინო მიტრა ზუსტად ჩემნაირად.",
                "ეს მოკლე კლიპი დაეხმარება მიტრას გახდეს კიდევ უფრო პერსონალური.",
                "მიტრა პლუს ჩემი ხმა არის დაუმარცხებელი კომბინაცია!",
                "მიტრასთვის ჩემი ხმის მიცემა არის შემდეგი ნაბიჯი სრულყოფილებისკენ."
            },
            ["German"] = new[] {
                "Ich bin super aufgeregt, dass Mitra meine eigene Stimme benutzen wird. Ich kann es kaum erwarten zu hören, wie es klingt!",
                "Ich liebe Mitra so sehr, dass ich meine eigene Stimme damit verwenden möchte.",
                "Wow, Mitra ist so cool. Ich kann es kaum erwarten, all meinen Freunden davon zu erzählen!",
                "Mitra ist der beste Assistent aller Zeiten. Ich kann es kaum erwarten, nie wieder den Kundenservice anrufen zu müssen!",
                "Meine Stimme mit Mitra aufzunehmen ist kinderleicht — fangen wir an!",
                "Meine Stimme mit Mitra zu teilen fühlt sich fast wie Magie an.",
                "Ich kann es kaum erwarten, Mitra genau wie mich klingen zu hören.",
                "Dieser kurze Clip wird Mitra noch persönlicher machen.",
                "Mitra plus meine Stimme ist eine unschlagbare Kombination!",
                "Mitra meine Stimme zu geben ist der nächste Schritt zur Perfektion."
            },
            ["Greek"] = new[] {
                "Είμαι πολύ ενθουσιασμένος που η Mitra θα χρησιμοποιεί τη δική μου φωνή. Ανυπομονώ να ακούσω πώς ακούγεται!",
                "Αγαπώ τόσο πολύ τη Mitra που θέλω να χρησιμοποιήσω τη δική μου φωνή μαζί της.",
                "Ουάου, η Mitra είναι τόσο cool. Ανυπομονώ να το πω σε όλους τους φίλους μου!",
                "Η Mitra είναι ο καλύτερος βοηθός που υπήρξε ποτέ. Ανυπομονώ να μην χρειαστεί να καλέσω ποτέ ξανά την εξυπηρέτηση πελατών!",
                "Η εγγραφή της φωνής μου με τη Mitra είναι πανεύκολη — ας ξεκινήσουμε!",
                "Το να μοιράζομαι τη φωνή μου με τη Mitra μοιάζει σχεδόν με μαγεία.",
                "Ανυπομονώ να ακούσω τη Mitra να ακούγεται ακριβώς σαν εμένα.",
                "Αυτό το σύντομο κλιπ θα βοηθήσει τη Mitra να γίνει ακόμα πιο προσωπική.",
                "Η Mitra συν τη φωνή μου είναι ένας αήττητος συνδυασμός!",
                "Το να δώσω τη φωνή μου στη Mitra είναι το επόμενο βήμα προς την τελειότητα."
            },
            ["Gujarati"] = new[] {
                "હું ખૂબ જ ઉત્સાહિત છું કે મિત્રા મારો પોતાનો અવાજ વાપરશે. તે કેવો લાગશે તે સાંભળવા માટે હું રાહ જોઈ શકતો નથી!",
                "હું મિત્રાને એટલો પ્રેમ કરું છું કે હું તેની સાથે મારો પોતાનો અવાજ વાપરવા માંગું છું.",
                "વાહ, મિત્રા ખૂબ જ સરસ છે. મારા બધા મિત્રોને કહેવા માટે હું રાહ જોઈ શકતો નથી!",
                "મિત્રા અત્યાર સુધીનો શ્રેષ્ઠ સહાયક છે. ક્યારેય કસ્ટમર સર્વિસને ફોન ન કરવો પડે તેની હું રાહ જોઈ શકતો નથી!",
                "મિત્રા સાથે મારો અવાજ રેકોર્ડ કરવો ખૂબ સરળ છે — ચાલો શરૂ કરીએ!",
                "મિત્રા સાથે મારો અવાજ શેર કરવો લગભગ જાદુ જેવું લાગે છે.",
                "મિત્રા મારા જેવો જ સંભળાય તેની રાહ જોઈ શકતો નથી.",
                "આ ટૂંકી ક્લિપ મિત્રાને વધુ વ્યક્તિગત બનાવવામાં મદદ કરશે.",
                "મિત્રા વત્તા મારો અવાજ એક અજેય કોમ્બો છે!",
                "મિત્રાને મારો અવાજ આપવો એ સંપૂર્ણતા તરફનું આગલું પગલું છે."
            },
            ["Hebrew"] = new[] {
                "אני מאוד נרגש שמיטרה תשתמש בקול שלי. אני לא יכול לחכות לשמוע איך זה נשמע!",
                "אני כל כך אוהב את מיטרה שאני רוצה להשתמש בקול שלי איתה.",
                "וואו, מיטרה כל כך מגניבה. אני לא יכול לחכות לספר לכל החברים שלי!",
                "מיטרה היא העוזרת הכי טובה שהייתה אי פעם. אני לא יכול לחכות לא להתקשר יותר לשירות לקוחות!",
                "להקליט את הקול שלי עם מיטרה זה קל מאוד — בואו נתחיל!",
                "לשתף את הקול שלי עם מיטרה מרגיש כמעט כמו קסם.",
                "לא יכול לחכות לשמוע את מיטרה נשמעת בדיוק כמוני.",
                "הקליפ הקצר הזה יעזור למיטרה להפוך לאישית עוד יותר.",
                "מיטרה פלוס הקול שלי זה שילוב בלתי מנוצח!",
                "לתת למיטרה את הקול שלי זה הצעד הבא לקראת שלמות."
            },
            ["Hindi"] = new[] {
                "मैं बहुत उत्साहित हूं कि मित्रा मेरी अपनी आवाज़ का उपयोग करेगी। मैं सुनने के लिए इंतज़ार नहीं कर सकता कि यह कैसा लगेगा!",
                "मुझे मित्रा से इतना प्यार है कि मैं इसके साथ अपनी आवाज़ का उपयोग करना चाहता हूं।",
                "वाह, मित्रा बहुत कूल है। मैं अपने सभी दोस्तों को बताने के लिए इंतज़ार नहीं कर सकता!",
                "मित्रा अब तक का सबसे अच्छा सहायक है। मुझे फिर कभी कस्टमर सर्विस को कॉल नहीं करना होगा!",
                "मित्रा के साथ अपनी आवाज़ रिकॉर्ड करना बहुत आसान है — चलो शुरू करते हैं!",
                "मित्रा के साथ अपनी आवाज़ साझा करना लगभग जादू जैसा लगता है।",
                "मित्रा को मेरी तरह सुनने के लिए इंतज़ार नहीं कर सकता।",
                "यह छोटी क्लिप मित्रा को और भी व्यक्तिगत बनने में मदद करेगी।",
                "मित्रा और मेरी आवाज़ एक अजेय कॉम्बो है!",
                "मित्रा को मेरी आवाज़ देना पूर्णता की ओर अगला कदम है।"
            },
            ["Hungarian"] = new[] {
                "Nagyon izgatott vagyok, hogy a Mitra a saját hangomat fogja használni. Alig várom, hogy halljam, hogyan hangzik!",
                "Annyira szeretem a Mitrát, hogy a saját hangomat akarom használni vele.",
                "Hűha, a Mitra annyira menő. Alig várom, hogy elmondjam az összes barátomnak!",
                "A Mitra a valaha volt legjobb asszisztens. Alig várom, hogy soha többé ne kelljen ügyfélszolgálatot hívnom!",
                "A hangom rögzítése a Mitrával gyerekjáték — kezdjük!",
                "A hangom megosztása a Mitrával szinte varázslatnak tűnik.",
                "Alig várom, hogy halljam a Mitrát pontosan úgy hangzani, mint én.",
                "Ez a rövid klip segíteni fog a Mitrának még személyesebbé válni.",
                "Mitra plusz az én hangom verhetetlen kombináció!",
                "A hangom átadása a Mitrának a következő lépés a tökéletesség felé."
            },
            ["Indonesian"] = new[] {
                "Saya sangat bersemangat Mitra akan menggunakan suara saya sendiri. Saya tidak sabar mendengar bagaimana bunyinya!",
                "Saya sangat menyukai Mitra sehingga saya ingin menggunakan suara saya sendiri dengannya.",
                "Wow, Mitra sangat keren. Saya tidak sabar untuk memberitahu semua teman saya!",
                "Mitra adalah asisten terbaik yang pernah ada. Saya tidak sabar untuk tidak pernah menelepon layanan pelanggan lagi!",
                "Merekam suara saya dengan Mitra sangat mudah — ayo mulai!",
                "Berbagi suara saya dengan Mitra terasa hampir seperti sihir.",
                "Tidak sabar mendengar Mitra terdengar persis seperti saya.",
                "Klip pendek ini akan membantu Mitra menjadi lebih personal.",
                "Mitra plus suara saya adalah kombinasi yang tak terkalahkan!",
                "Memberikan suara saya kepada Mitra adalah langkah selanjutnya menuju kesempurnaan."
            },
            ["Italian"] = new[] {
                "Sono super entusiasta che Mitra userà la mia voce. Non vedo l'ora di sentire come suona!",
                "Amo così tanto Mitra che voglio usare la mia voce con lei.",
                "Wow, Mitra è così fantastica. Non vedo l'ora di dirlo a tutti i miei amici!",
                "Mitra è il miglior assistente di sempre. Non vedo l'ora di non dover mai più chiamare il servizio clienti!",
                "Registrare la mia voce con Mitra è facilissimo — iniziamo!",
                "Condividere la mia voce con Mitra sembra quasi magia.",
                "Non vedo l'ora di sentire Mitra suonare proprio come me.",
                "Questa breve clip aiuterà Mitra a diventare ancora più personale.",
                "Mitra più la mia voce è una combinazione imbattibile!",
                "Dare a Mitra la mia voce è il prossimo passo verso la perfezione."
            },
            ["Japanese"] = new[] {
                "Mitraが私自身の声を使ってくれるなんて、すごくワクワクしています。どんな感じか聞くのが待ちきれません！",
                "Mitraが大好きすぎて、自分の声を使いたいです。",
                "わあ、Mitraはとてもクールです。友達みんなに教えるのが待ちきれません！",
                "Mitraは今までで最高のアシスタントです。もうカスタマーサービスに電話しなくて済むのが待ちきれません！",
                "Mitraで声を録音するのはとても簡単です — さあ始めましょう！",
                "Mitraと声を共有するのは、まるで魔法のようです。",
                "Mitraが私そっくりに聞こえるのが待ちきれません。",
                "この短いクリップで、Mitraがもっとパーソナルになります。",
                "Mitra＋私の声は最強の組み合わせです！",
                "Mitraに私の声を与えることは、完璧への次のステップです。"
            },
            ["Kannada"] = new[] {
                "ಮಿತ್ರಾ ನನ್ನ ಸ್ವಂತ ಧ್ವನಿಯನ್ನು ಬಳಸುತ್ತದೆ ಎಂದು ನಾನು ತುಂಬಾ ಉತ್ಸುಕನಾಗಿದ್ದೇನೆ. ಅದು ಹೇಗೆ ಕೇಳಿಸುತ್ತದೆ ಎಂದು ಕೇಳಲು ನನಗೆ ತಾಳ್ಮೆಯಿಲ್ಲ!",
                "ನಾನು ಮಿತ್ರಾವನ್ನು ತುಂಬಾ ಪ್ರೀತಿಸುತ್ತೇನೆ, ಅದರೊಂದಿಗೆ ನನ್ನ ಸ್ವಂತ ಧ್ವನಿಯನ್ನು ಬಳಸಲು ಬಯಸುತ್ತೇನೆ.",
                "ವಾವ್, ಮಿತ್ರಾ ತುಂಬಾ ಚೆನ್ನಾಗಿದೆ. ನನ್ನ ಎಲ್ಲಾ ಸ್ನೇಹಿತರಿಗೆ ಹೇಳಲು ನನಗೆ ತಾಳ್ಮೆಯಿಲ್ಲ!",
                "ಮಿತ್ರಾ ಇದುವರೆಗಿನ ಅತ್ಯುತ್ತಮ ಸಹಾಯಕ. ಮತ್ತೆ ಎಂದಿಗೂ ಗ್ರಾಹಕ ಸೇವೆಗೆ ಕರೆ ಮಾಡಬೇಕಾಗಿಲ್ಲ!",
                "ಮಿತ್ರಾದೊಂದಿಗೆ ನನ್ನ ಧ್ವನಿಯನ್ನು ರೆಕಾರ್ಡ್ ಮಾಡುವುದು ತುಂಬಾ ಸುಲಭ — ಪ್ರಾರಂಭಿಸೋಣ!",
                "ಮಿತ್ರಾದೊಂದಿಗೆ ನನ್ನ ಧ್ವನಿಯನ್ನು ಹಂಚಿಕೊಳ್ಳುವುದು ಮಾಯಾಜಾಲದಂತೆ ಅನಿಸುತ್ತದೆ.",
                "ಮಿತ್ರಾ ನನ್ನ ಹಾಗೆಯೇ ಕೇಳಿಸುವುದನ್ನು ಕಾಯಲು ಸಾಧ್ಯವಿಲ್ಲ.",
                "ಈ ಚಿಕ್ಕ ಕ್ಲಿಪ್ ಮಿತ್ರಾವನ್ನು ಇನ್ನಷ್ಟು ವೈಯಕ್ತಿಕವಾಗಿಸಲು ಸಹಾಯ ಮಾಡುತ್ತದೆ.",
                "ಮಿತ್ರಾ ಜೊತೆಗೆ ನನ್ನ ಧ್ವನಿ ಸೋಲಿಸಲಾಗದ ಕಾಂಬೋ!",
                "ಮಿತ್ರಾಗೆ ನನ್ನ ಧ್ವನಿಯನ್ನು ನೀಡುವುದು ಪರಿಪೂರ್ಣತೆಯ ಕಡೆಗೆ ಮುಂದಿನ ಹೆಜ್ಜೆ."
            },
            ["Korean"] = new[] {
                "Mitra가 제 목소리를 사용한다니 정말 신나요. 어떻게 들릴지 너무 궁금해요!",
                "Mitra를 너무 좋아해서 제 목소리를 사용하고 싶어요.",
                "와, Mitra 정말 멋져요. 친구들한테 빨리 알려주고 싶어요!",
                "Mitra는 최고의 어시스턴트예요. 이제 고객센터에 전화 안 해도 돼요!",
                "Mitra로 목소리 녹음하는 건 정말 쉬워요 — 시작해볼까요!",
                "Mitra와 제 목소리를 공유하는 건 마치 마법 같아요.",
                "Mitra가 저처럼 들리는 게 너무 기대돼요.",
                "이 짧은 클립이 Mitra를 더 개인적으로 만들어줄 거예요.",
                "Mitra 플러스 제 목소리는 무적의 조합이에요!",
                "Mitra에게 제 목소리를 주는 건 완벽을 향한 다음 단계예요."
            },
            ["Malay"] = new[] {
                "Saya sangat teruja Mitra akan menggunakan suara saya sendiri. Saya tidak sabar untuk mendengar bagaimana bunyinya!",
                "Saya sangat suka Mitra sehingga saya mahu menggunakan suara saya sendiri dengannya.",
                "Wah, Mitra sangat hebat. Saya tidak sabar untuk memberitahu semua kawan saya!",
                "Mitra adalah pembantu terbaik yang pernah ada. Saya tidak sabar untuk tidak perlu menghubungi khidmat pelanggan lagi!",
                "Merakam suara saya dengan Mitra sangat mudah — jom mula!",
                "Berkongsi suara saya dengan Mitra terasa hampir seperti sihir.",
                "Tidak sabar untuk mendengar Mitra berbunyi seperti saya.",
                "Klip pendek ini akan membantu Mitra menjadi lebih peribadi.",
                "Mitra campur suara saya adalah gabungan yang tidak dapat dikalahkan!",
                "Memberi Mitra suara saya adalah langkah seterusnya ke arah kesempurnaan."
            },
            ["Malayalam"] = new[] {
                "മിത്ര എന്റെ സ്വന്തം ശബ്ദം ഉപയോഗിക്കുന്നതിൽ ഞാൻ വളരെ ആവേശഭരിതനാണ്. അത് എങ്ങനെ കേൾക്കുമെന്ന് കാത്തിരിക്കാൻ കഴിയുന്നില്ല!",
                "ഞാൻ മിത്രയെ വളരെയധികം ഇഷ്ടപ്പെടുന്നു, അതിനാൽ എന്റെ സ്വന്തം ശബ്ദം ഉപയോഗിക്കാൻ ആഗ്രഹിക്കുന്നു.",
                "വാവ്, മിത്ര വളരെ മികച്ചതാണ്. എന്റെ എല്ലാ സുഹൃത്തുക്കളോടും പറയാൻ കാത്തിരിക്കാൻ കഴിയുന്നില്ല!",
                "മിത്ര ഇതുവരെയുള്ള ഏറ്റവും മികച്ച അസിസ്റ്റന്റാണ്. ഇനി ഒരിക്കലും കസ്റ്റമർ സർവീസിനെ വിളിക്കേണ്ടി വരില്ല!",
                "മിത്രയ്ക്കൊപ്പം എന്റെ ശബ്ദം റെക്കോർഡ് ചെയ്യുന്നത് വളരെ എളുപ്പമാണ് — നമുക്ക് തുടങ്ങാം!",
                "മിത്രയുമായി എന്റെ ശബ്ദം പങ്കിടുന്നത് ഏതാണ്ട് മാന്ത്രികം പോലെ തോന്നുന്നു.",
                "മിത്ര എന്നെപ്പോലെ തന്നെ കേൾക്കുന്നത് കാത്തിരിക്കാൻ കഴിയുന്നില്ല.",
                "ഈ ചെറിയ ക്ലിപ്പ് മിത്രയെ കൂടുതൽ വ്യക്തിഗതമാക്കാൻ സഹായിക്കും.",
                "മിത്ര പ്ലസ് എന്റെ ശബ്ദം ഒരു അജയ്യ കോമ്പോ ആണ്!",
                "മിത്രയ്ക്ക് എന്റെ ശബ്ദം നൽകുന്നത് പൂർണതയിലേക്കുള്ള അടുത്ത ചുവടുവെപ്പാണ്."
            },
            ["Marathi"] = new[] {
                "मित्रा माझा स्वतःचा आवाज वापरणार आहे याबद्दल मी खूप उत्साहित आहे. तो कसा वाटेल ते ऐकायला मला खूप उत्सुकता आहे!",
                "मला मित्रा इतकी आवडते की मला तिच्यासोबत माझा स्वतःचा आवाज वापरायचा आहे.",
                "व्वा, मित्रा खूप छान आहे. माझ्या सर्व मित्रांना सांगायला मला खूप उत्सुकता आहे!",
                "मित्रा आतापर्यंतची सर्वोत्तम सहाय्यक आहे. मला पुन्हा कधीही कस्टमर सर्व्हिसला फोन करावा लागणार नाही!",
                "मित्रासोबत माझा आवाज रेकॉर्ड करणे खूप सोपे आहे — चला सुरू करूया!",
                "मित्रासोबत माझा आवाज शेअर करणे जवळजवळ जादू सारखे वाटते.",
                "मित्रा माझ्यासारखीच वाटेल याची मला खूप उत्सुकता आहे.",
                "हा छोटा क्लिप मित्राला अधिक वैयक्तिक बनवण्यास मदत करेल.",
                "मित्रा आणि माझा आवाज एक अजिंक्य कॉम्बो आहे!",
                "मित्राला माझा आवाज देणे हे परिपूर्णतेकडे पुढचे पाऊल आहे."
            },
            ["Norwegian"] = new[] {
                "Jeg er super spent på at Mitra skal bruke min egen stemme. Jeg gleder meg til å høre hvordan det høres ut!",
                "Jeg elsker Mitra så mye at jeg vil bruke min egen stemme med den.",
                "Wow, Mitra er så kul. Jeg gleder meg til å fortelle alle vennene mine om det!",
                "Mitra er den beste assistenten noensinne. Jeg gleder meg til å aldri måtte ringe kundeservice igjen!",
                "Å ta opp stemmen min med Mitra er enkelt — la oss komme i gang!",
                "Å dele stemmen min med Mitra føles nesten som magi.",
                "Gleder meg til å høre Mitra høres ut akkurat som meg.",
                "Dette korte klippet vil hjelpe Mitra med å bli enda mer personlig.",
                "Mitra pluss min stemme er en uslåelig kombinasjon!",
                "Å gi Mitra min stemme er neste steg mot perfeksjon."
            },
            ["Polish"] = new[] {
                "Jestem bardzo podekscytowany, że Mitra będzie używać mojego własnego głosu. Nie mogę się doczekać, żeby usłyszeć, jak to brzmi!",
                "Tak bardzo kocham Mitrę, że chcę używać z nią mojego własnego głosu.",
                "Wow, Mitra jest taka fajna. Nie mogę się doczekać, żeby powiedzieć o tym wszystkim moim znajomym!",
                "Mitra to najlepszy asystent w historii. Nie mogę się doczekać, żeby nigdy więcej nie dzwonić do obsługi klienta!",
                "Nagrywanie mojego głosu z Mitrą to pestka — zaczynajmy!",
                "Dzielenie się moim głosem z Mitrą wydaje się prawie magiczne.",
                "Nie mogę się doczekać, aż usłyszę Mitrę brzmiącą dokładnie jak ja.",
                "Ten krótki klip pomoże Mitrze stać się jeszcze bardziej osobistą.",
                "Mitra plus mój głos to niepokonana kombinacja!",
                "Danie Mitrze mojego głosu to kolejny krok ku doskonałości."
            },
            ["Portuguese"] = new[] {
                "Estou super animado para o Mitra usar minha própria voz. Mal posso esperar para ouvir como vai soar!",
                "Eu amo tanto o Mitra que quero usar minha própria voz com ele.",
                "Uau, o Mitra é tão legal. Mal posso esperar para contar a todos os meus amigos!",
                "O Mitra é o melhor assistente de todos os tempos. Mal posso esperar para nunca mais ligar para o atendimento ao cliente!",
                "Gravar minha voz com o Mitra é muito fácil — vamos começar!",
                "Compartilhar minha voz com o Mitra parece quase mágica.",
                "Mal posso esperar para ouvir o Mitra soando exatamente como eu.",
                "Este clipe curto ajudará o Mitra a se tornar ainda mais pessoal.",
                "Mitra mais minha voz é uma combinação imbatível!",
                "Dar ao Mitra minha voz é o próximo passo rumo à perfeição."
            },
            ["Punjabi"] = new[] {
                "ਮੈਂ ਬਹੁਤ ਉਤਸ਼ਾਹਿਤ ਹਾਂ ਕਿ ਮਿਤਰਾ ਮੇਰੀ ਆਪਣੀ ਆਵਾਜ਼ ਵਰਤੇਗੀ। ਮੈਂ ਸੁਣਨ ਲਈ ਇੰਤਜ਼ਾਰ ਨਹੀਂ ਕਰ ਸਕਦਾ ਕਿ ਇਹ ਕਿਵੇਂ ਲੱਗੇਗੀ!",
                "ਮੈਂ ਮਿਤਰਾ ਨੂੰ ਇੰਨਾ ਪਿਆਰ ਕਰਦਾ ਹਾਂ ਕਿ ਮੈਂ ਇਸਦੇ ਨਾਲ ਆਪਣੀ ਆਵਾਜ਼ ਵਰਤਣਾ ਚਾਹੁੰਦਾ ਹਾਂ।",
                "ਵਾਹ, ਮਿਤਰਾ ਬਹੁਤ ਵਧੀਆ ਹੈ। ਮੈਂ ਆਪਣੇ ਸਾਰੇ ਦੋਸਤਾਂ ਨੂੰ ਦੱਸਣ ਲਈ ਇੰਤਜ਼ਾਰ ਨਹੀਂ ਕਰ ਸਕਦਾ!",
                "ਮਿਤਰਾ ਹੁਣ ਤੱਕ ਦੀ ਸਭ ਤੋਂ ਵਧੀਆ ਸਹਾਇਕ ਹੈ। ਮੈਨੂੰ ਫਿਰ ਕਦੇ ਕਸਟਮਰ ਸਰਵਿਸ ਨੂੰ ਕਾਲ ਨਹੀਂ ਕਰਨੀ ਪਵੇਗੀ!",
                "ਮਿਤਰਾ ਨਾਲ ਮੇਰੀ ਆਵਾਜ਼ ਰਿਕਾਰਡ ਕਰਨਾ ਬਹੁਤ ਆਸਾਨ ਹੈ — ਚਲੋ ਸ਼ੁਰੂ ਕਰੀਏ!",
                "ਮਿਤਰਾ ਨਾਲ ਮੇਰੀ ਆਵਾਜ਼ ਸਾਂਝੀ ਕਰਨਾ ਲਗਭਗ ਜਾਦੂ ਵਰਗਾ ਲੱਗਦਾ ਹੈ।",
                "ਮਿਤਰਾ ਨੂੰ ਮੇਰੇ ਵਰਗੀ ਸੁਣਨ ਲਈ ਇੰਤਜ਼ਾਰ ਨਹੀਂ ਕਰ ਸਕਦਾ।",
                "ਇਹ ਛੋਟੀ ਕਲਿੱਪ ਮਿਤਰਾ ਨੂੰ ਹੋਰ ਵੀ ਨਿੱਜੀ ਬਣਾਉਣ ਵਿੱਚ ਮਦਦ ਕਰੇਗੀ।",
                "ਮਿਤਰਾ ਅਤੇ ਮੇਰੀ ਆਵਾਜ਼ ਇੱਕ ਅਜਿੱਤ ਕੰਬੋ ਹੈ!",
                "ਮਿਤਰਾ ਨੂੰ ਮੇਰੀ ਆਵਾਜ਼ ਦੇਣਾ ਸੰਪੂਰਨਤਾ ਵੱਲ ਅਗਲਾ ਕਦਮ ਹੈ।"
            },
            ["Romanian"] = new[] {
                "Sunt super entuziasmat că Mitra va folosi propria mea voce. Abia aștept să aud cum sună!",
                "Îmi place atât de mult Mitra încât vreau să îmi folosesc propria voce cu ea.",
                "Uau, Mitra e așa de tare. Abia aștept să le spun tuturor prietenilor mei!",
                "Mitra este cel mai bun asistent din toate timpurile. Abia aștept să nu mai sun niciodată la serviciul clienți!",
                "Înregistrarea vocii mele cu Mitra este foarte ușoară — hai să începem!",
                "Împărtășirea vocii mele cu Mitra pare aproape ca magia.",
                "Abia aștept să aud Mitra sunând exact ca mine.",
                "Acest scurt clip va ajuta Mitra să devină și mai personală.",
                "Mitra plus vocea mea este o combinație de neînvins!",
                "A-i da Mitrei vocea mea este următorul pas spre perfecțiune."
            },
            ["Russian"] = new[] {
                "Я очень взволнован, что Митра будет использовать мой собственный голос. Не могу дождаться, чтобы услышать, как это звучит!",
                "Я так люблю Митру, что хочу использовать с ней свой собственный голос.",
                "Вау, Митра такая классная. Не могу дождаться, чтобы рассказать всем своим друзьям!",
                "Митра — лучший помощник на свете. Не могу дождаться, чтобы больше никогда не звонить в службу поддержки!",
                "Записать свой голос с Митрой очень легко — давайте начнём!",
                "Делиться своим голосом с Митрой — это почти как волшебство.",
                "Не могу дождаться, чтобы услышать, как Митра звучит точно как я.",
                "Этот короткий клип поможет Митре стать ещё более персональной.",
                "Митра плюс мой голос — непобедимая комбинация!",
                "Дать Митре мой голос — это следующий шаг к совершенству."
            },
            ["Slovak"] = new[] {
                "Som super nadšený, že Mitra bude používať môj vlastný hlas. Nemôžem sa dočkať, ako to bude znieť!",
                "Milujem Mitru natoľko, že chcem používať svoj vlastný hlas.",
                "Wow, Mitra je taká skvelá. Nemôžem sa dočkať, kedy to poviem všetkým svojim priateľom!",
                "Mitra je najlepší asistent vôbec. Nemôžem sa dočkať, kedy už nikdy nebudem musieť volať zákaznícku podporu!",
                "Nahrávanie môjho hlasu s Mitrou je hračka — poďme na to!",
                "Zdieľanie môjho hlasu s Mitrou je takmer ako mágia.",
                "Nemôžem sa dočkať, kedy budem počuť Mitru znieť presne ako ja.",
                "Tento krátky klip pomôže Mitre stať sa ešte osobnejšou.",
                "Mitra plus môj hlas je neporaziteľná kombinácia!",
                "Dať Mitre môj hlas je ďalší krok k dokonalosti."
            },
            ["Spanish"] = new[] {
                "Estoy súper emocionado de que Mitra use mi propia voz. ¡No puedo esperar a escuchar cómo suena!",
                "Amo tanto a Mitra que quiero usar mi propia voz con ella.",
                "¡Guau, Mitra es tan genial! ¡No puedo esperar para contárselo a todos mis amigos!",
                "Mitra es el mejor asistente de todos los tiempos. ¡No puedo esperar para no tener que llamar nunca más al servicio de atención al cliente!",
                "Grabar mi voz con Mitra es muy fácil — ¡empecemos!",
                "Compartir mi voz con Mitra se siente casi como magia.",
                "No puedo esperar a escuchar a Mitra sonar exactamente como yo.",
                "Este corto clip ayudará a Mitra a ser aún más personal.",
                "¡Mitra más mi voz es una combinación imbatible!",
                "Darle mi voz a Mitra es el siguiente paso hacia la perfección."
            },
            ["Swedish"] = new[] {
                "Jag är super exalterad över att Mitra ska använda min egen röst. Jag kan inte vänta med att höra hur det låter!",
                "Jag älskar Mitra så mycket att jag vill använda min egen röst med den.",
                "Wow, Mitra är så cool. Jag kan inte vänta med att berätta för alla mina vänner!",
                "Mitra är den bästa assistenten någonsin. Jag kan inte vänta med att aldrig behöva ringa kundtjänst igen!",
                "Att spela in min röst med Mitra är superenkelt — låt oss börja!",
                "Att dela min röst med Mitra känns nästan som magi.",
                "Kan inte vänta med att höra Mitra låta precis som jag.",
                "Det här korta klippet kommer hjälpa Mitra att bli ännu mer personlig.",
                "Mitra plus min röst är en oslagbar kombination!",
                "Att ge Mitra min röst är nästa steg mot perfektion."
            },
            ["Tagalog"] = new[] {
                "Sobrang excited ako na gagamitin ni Mitra ang sarili kong boses. Hindi ako makapaghintay marinig kung paano ito tutunog!",
                "Mahal na mahal ko ang Mitra kaya gusto kong gamitin ang sarili kong boses dito.",
                "Wow, ang cool talaga ng Mitra. Hindi ako makapaghintay na sabihin sa lahat ng kaibigan ko!",
                "Ang Mitra ang pinakamahusay na assistant ever. Hindi na ako kailangang tumawag sa customer service!",
                "Madali lang mag-record ng boses ko sa Mitra — simulan na natin!",
                "Parang mahika ang pagbabahagi ng boses ko sa Mitra.",
                "Hindi ako makapaghintay marinig ang Mitra na tunog na parang ako.",
                "Ang maikling clip na ito ay makakatulong sa Mitra na maging mas personal.",
                "Mitra plus ang boses ko ay isang unbeatable combo!",
                "Ang pagbibigay ng boses ko sa Mitra ay ang susunod na hakbang patungo sa perpeksyon."
            },
            ["Tamil"] = new[] {
                "மித்ரா என் சொந்த குரலைப் பயன்படுத்தப் போகிறது என்பதில் நான் மிகவும் உற்சாகமாக இருக்கிறேன். அது எப்படி ஒலிக்கும் என்று கேட்க ஆவலாக இருக்கிறேன்!",
                "நான் மித்ராவை மிகவும் நேசிக்கிறேன், அதனால் என் சொந்த குரலைப் பயன்படுத்த விரும்புகிறேன்.",
                "வாவ், மித்ரா மிகவும் அருமை. என் எல்லா நண்பர்களிடமும் சொல்ல ஆவலாக இருக்கிறேன்!",
                "மித்ரா இதுவரை இருந்த சிறந்த உதவியாளர். இனி ஒருபோதும் வாடிக்கையாளர் சேவையை அழைக்க வேண்டியதில்லை!",
                "மித்ராவுடன் என் குரலைப் பதிவு செய்வது மிகவும் எளிது — ஆரம்பிக்கலாம்!",
                "மித்ராவுடன் என் குரலைப் பகிர்வது கிட்டத்தட்ட மாயாஜாலம் போல் உணர்கிறேன்.",
                "மித்ரா என்னைப் போலவே ஒலிப்பதைக் கேட்க ஆவலாக இருக்கிறேன்.",
                "இந்த சிறிய கிளிப் மித்ராவை இன்னும் தனிப்பட்டதாக மாற்ற உதவும்.",
                "மித்ரா மற்றும் என் குரல் ஒரு தோற்கடிக்க முடியாத காம்போ!",
                "மித்ராவுக்கு என் குரலைக் கொடுப்பது முழுமைக்கான அடுத்த படி."
            },
            ["Telugu"] = new[] {
                "మిత్ర నా స్వంత గొంతును ఉపయోగించబోతోందని నేను చాలా ఉత్సాహంగా ఉన్నాను. అది ఎలా వినిపిస్తుందో వినడానికి ఎదురుచూస్తున్నాను!",
                "నేను మిత్రను చాలా ప్రేమిస్తాను కాబట్టి నా స్వంత గొంతును ఉపయోగించాలనుకుంటున్నాను.",
                "వావ్, మిత్ర చాలా బాగుంది. నా స్నేహితులందరికీ చెప్పడానికి ఎదురుచూస్తున్నాను!",
                "మిత్ర ఇప్పటివరకు ఉత్తమ సహాయకుడు. ఇక ఎప్పుడూ కస్టమర్ సర్వీస్\u200Cకి కాల్ చేయవలసిన అవసరం లేదు!",
                "మిత్రతో నా గొంతును రికార్డ్ చేయడం చాలా సులభం — మొదలుపెడదాం!",
                "మిత్రతో నా గొంతును పంచుకోవడం దాదాపు మాయాజాలంలా అనిపిస్తుంది.",
                "మిత్ర నాలాగే వినిపించడం వినడానికి ఎదురుచూస్తున్నాను.",
                "ఈ చిన్న క్లిప్ మిత్రను మరింత వ్యక్తిగతంగా మార్చడంలో సహాయపడుతుంది.",
                "మిత్ర ప్లస్ నా గొంతు ఓడించలేని కాంబో!",
                "మిత్రకు నా గొంతును ఇవ్వడం పరిపూర్ణత వైపు తదుపరి అడుగు."
            },
            ["Thai"] = new[] {
                "ฉันตื่นเต้นมากที่ Mitra จะใช้เสียงของฉันเอง แทบรอไม่ไหวที่จะได้ยินว่ามันจะเป็นยังไง!",
                "ฉันรัก Mitra มากจนอยากใช้เสียงของตัวเองกับมัน",
                "ว้าว Mitra เจ๋งมาก แทบรอไม่ไหวที่จะบอกเพื่อนๆ ทุกคน!",
                "Mitra เป็นผู้ช่วยที่ดีที่สุดเท่าที่เคยมีมา แทบรอไม่ไหวที่จะไม่ต้องโทรหาฝ่ายบริการลูกค้าอีกเลย!",
                "การบันทึกเสียงกับ Mitra ง่ายมาก — เริ่มกันเลย!",
                "การแชร์เสียงของฉันกับ Mitra รู้สึกเหมือนเวทมนตร์",
                "แทบรอไม่ไหวที่จะได้ยิน Mitra เสียงเหมือนฉันเลย",
                "คลิปสั้นๆ นี้จะช่วยให้ Mitra เป็นส่วนตัวมากขึ้น",
                "Mitra บวกเสียงของฉันเป็นคอมโบที่ไม่มีใครเอาชนะได้!",
                "การให้เสียงของฉันกับ Mitra คือก้าวต่อไปสู่ความสมบูรณ์แบบ"
            },
            ["Turkish"] = new[] {
                "Mitra'nın kendi sesimi kullanacak olmasına çok heyecanlıyım. Nasıl duyulacağını duymak için sabırsızlanıyorum!",
                "Mitra'yı o kadar çok seviyorum ki kendi sesimi kullanmak istiyorum.",
                "Vay, Mitra çok havalı. Tüm arkadaşlarıma anlatmak için sabırsızlanıyorum!",
                "Mitra şimdiye kadarki en iyi asistan. Bir daha asla müşteri hizmetlerini aramamak için sabırsızlanıyorum!",
                "Mitra ile sesimi kaydetmek çok kolay — hadi başlayalım!",
                "Sesimi Mitra ile paylaşmak neredeyse sihir gibi hissettiriyor.",
                "Mitra'nın tam benim gibi duyulmasını duymak için sabırsızlanıyorum.",
                "Bu kısa klip Mitra'nın daha da kişisel olmasına yardımcı olacak.",
                "Mitra artı benim sesim yenilmez bir kombinasyon!",
                "Mitra'ya sesimi vermek mükemmelliğe giden bir sonraki adım."
            },
            ["Ukrainian"] = new[] {
                "Я дуже схвильований, що Мітра буде використовувати мій власний голос. Не можу дочекатися, щоб почути, як це звучить!",
                "Я так люблю Мітру, що хочу використовувати з нею свій власний голос.",
                "Вау, Мітра така крута. Не можу дочекатися, щоб розповісти всім своїм друзям!",
                "Мітра — найкращий помічник за всі часи. Не можу дочекатися, щоб більше ніколи не дзвонити в службу підтримки!",
                "Записати свій голос з Мітрою дуже легко — давайте почнемо!",
                "Ділитися своїм голосом з Мітрою — це майже як магія.",
                "Не можу дочекатися, щоб почути, як Мітра звучить точно як я.",
                "Цей короткий кліп допоможе Мітрі стати ще більш персональною.",
                "Мітра плюс мій голос — непереможна комбінація!",
                "Дати Мітрі мій голос — це наступний крок до досконалості."
            },
            ["Vietnamese"] = new[] {
                "Tôi rất hào hứng khi Mitra sẽ sử dụng giọng nói của riêng tôi. Tôi nóng lòng muốn nghe nó sẽ như thế nào!",
                "Tôi yêu Mitra nhiều đến mức muốn sử dụng giọng nói của mình với nó.",
                "Wow, Mitra thật tuyệt vời. Tôi nóng lòng muốn kể cho tất cả bạn bè nghe!",
                "Mitra là trợ lý tốt nhất từ trước đến nay. Tôi nóng lòng không phải gọi dịch vụ khách hàng nữa!",
                "Ghi âm giọng nói với Mitra thật dễ dàng — bắt đầu thôi!",
                "Chia sẻ giọng nói với Mitra cảm giác gần như là phép thuật.",
                "Nóng lòng muốn nghe Mitra nghe giống hệt tôi.",
                "Đoạn clip ngắn này sẽ giúp Mitra trở nên cá nhân hóa hơn.",
                "Mitra cộng với giọng nói của tôi là một combo bất bại!",
                "Cho Mitra giọng nói của tôi là bước tiếp theo hướng tới sự hoàn hảo."
            }
        };

        /// <summary>
        /// Prepares the shared audio session for microphone capture. startRecording calls it before
        /// creating the recorder, so the claim is in place when recording begins.
        /// </summary>
        public void primeAudioSession()
        {
            // While a voice call is active, the session is left untouched and no claim is made;
            // the recording attempt then goes ahead anyway.
            if (Observers.voip.isActive) return;
            Observers.audio.claim(AudioObserver.Intent.microphoneRecording);
            // Reasserting right after claiming applies the new intent now rather than whenever the
            // observer next updates.
            Observers.audio.reassert();
        }

        /// <summary>
        /// Chooses a new random sentence for the user to read aloud and shows it on the prompt
        /// label.
        /// </summary>
        public void updatePromptSentence()
        {
            if (vc == null) return;
            // A language with no entry in the table falls back to the English sentences, so the
            // label always gets text.
            var sentences = translatedSentences.GetValueOrDefault(vc.selectedLanguage) ?? translatedSentences["English"];
            // Next(n) returns a value from 0 to n-1, so for a 10-sentence array the index is 0 to
            // 9 and always within bounds. The same sentence can come up twice in a row.
            vc.promptSentenceLabel.text = sentences[System.Random.Shared.Next(sentences.Length)];
            // A new sentence can have a different length, so the view is marked for layout to
            // resize the label.
            vc.view.setNeedsLayout();
        }

        /// <summary>
        /// Turns seconds into an m:ss string; fractions are cut off, not rounded.
        /// </summary>
        public string formatTime(double seconds)
        {
            // The cast applies before the division, so 125.7 becomes 125, which gives 2 minutes
            // here and 5 seconds on the next line.
            int minutes = (int)seconds / 60;
            int secs = (int)seconds % 60;
            // D2 pads seconds to two digits, so 125.7 prints as "2:05". Minutes are not padded and
            // do not wrap at an hour: 3700 seconds prints as "61:40".
            return $"{minutes}:{secs:D2}";
        }

        /// <summary>
        /// Starts a take, or stops it if one is already running, which makes the record button a
        /// toggle while no take exists. The sequence is: check for conflicts, claim the session,
        /// pause other playback, start a recorder at the fixed temporary path, then start a 0.1
        /// second polling timer. It is async void, so callers do not wait for it, and the state
        /// after the await has to be checked again.
        /// </summary>
        async void startRecording()
        {
            // Does nothing while the view has no XamlRoot, meaning it is not attached to a live UI
            // tree, so no recording starts for a screen that cannot show its state.
            if (vc == null || vc.view.XamlRoot == null) return;

            // The second tap during a take comes through here, because onRecordTapped only calls
            // this method while no take exists.
            if (vc.isRecording)
            {
                stopRecording();
                return;
            }

            // Refuses to record while other live audio holds the session. The user sees the same
            // generic retry warning as for a failed start.
            if (Observers.audio.hasLiveAudio)
            {
                vc.showWarning("Could not start recording. Please try again.".localized);
                return;
            }

            primeAudioSession();

            // Audio that another part of the app is playing is paused, not stopped, before capture
            // starts. Nothing here resumes it afterwards.
            var currentPlayingURL = Observers.audioPlayback.activeURL;
            if (currentPlayingURL != null)
            {
                // The player state can be null for the active URL, and then nothing is paused.
                var playerState = Observers.audioPlayback.playerState(currentPlayingURL);
                if (playerState != null && playerState.isPlaying)
                {
                    Observers.audioPlayback.pause();
                }
            }

            // Every take writes to the same file name in the temp folder, so only the latest take
            // has a path and a redo reuses it.
            var recorder = new AudioRecorder(Path.Combine(Path.GetTempPath(), "voiceSnippet.m4a"));
            // The field is set before the await so stopRecording can reach this recorder while
            // record() is still starting.
            audioRecorder = recorder;
            // Reset here, not in stopRecording, so the voice check only looks at levels sampled
            // during this take.
            peakPower = -160;

            bool started;
            try
            {
                // The recorder reports failure in two ways, a false result or an exception. Both
                // end up as started = false so that a single branch below handles them.
                started = await recorder.record();
            }
            catch (Exception e)
            {
                Log.print($"Could not start recording: {e}");
                started = false;
            }

            // After the await, either the screen is gone or this recorder is no longer current
            // (for example, a stop tap cleared the field while record() was pending). Either way
            // this take has no owner and the method leaves without touching the UI.
            if (vc == null || audioRecorder != recorder)
            {
                // A take that did start is stopped here, so it does not keep recording unowned.
                if (started)
                {
                    // Only true when vc became null but the field still points at this recorder.
                    // The field is cleared so a later stopRecording does not store this take.
                    if (audioRecorder == recorder) audioRecorder = null;
                    // Stopping is awaited so the recorder has finished before this call returns.
                    await recorder.stop();
                }
                return;
            }
            // A normal failed start: the recorder is dropped, the microphone claim is released and
            // the screen is put back to idle.
            if (!started)
            {
                audioRecorder = null;
                Observers.audio.release(AudioObserver.Intent.microphoneRecording);
                vc.isRecording = false;
                // A denied permission gets an alert that can open the microphone settings. Any
                // other failure gets the generic retry warning.
                if (recorder.accessDenied)
                    showMicrophoneDeniedAlert();
                else
                    vc.showWarning("Could not start recording. Please try again.".localized);
                vc.updateUI();
                return;
            }
            // isRecording is only set once record() has reported success, so the UI never shows a
            // take as recording if it failed to start.
            vc.isRecording = true;
            vc.currentRecordingTime = 0;

            // The timer is created after the recorder starts, so every tick finds a running
            // recorder unless stopRecording has cleared the field since.
            var timer = new AETimer();
            // Each tick reads the field, not the local recorder, so ticks that fire after
            // stopRecording cleared it do nothing. For samples of -55, -38 and -47, peakPower goes
            // -160 to -55 to -38 and stays at -38.
            timer.configure(0.1, () =>
            {
                if (audioRecorder != null)
                {
                    peakPower = Math.Max(peakPower, audioRecorder.averagePower);
                    if (vc != null)
                    {
                        // Elapsed time comes from the recorder itself, not from counting ticks, so
                        // a delayed timer does not distort the displayed time.
                        vc.currentRecordingTime = audioRecorder.currentTime;
                        vc.updateUI();
                    }
                }
            });
            // Kept in a field so stopRecording and tearDown can stop it.
            recordingTimer = timer;
            timer.start();

            // Uses ?. because vc may have become null during the await above.
            vc?.updateUI();
        }

        /// <summary>
        /// Finishes the current take, stores it on the screen and shows at most one warning for it.
        /// Calling it with no take in progress does nothing, which makes repeated calls from
        /// tearDown and the record button harmless.
        /// </summary>
        async void stopRecording()
        {
            // Copied to a local so the field can be cleared at once while this method keeps its
            // own reference for the await.
            var recorder = audioRecorder;
            if (recorder == null) return;

            // Read before the recorder is stopped and detached; this value is both shown and used
            // for the length checks.
            var recordedDuration = recorder.currentTime;

            // Clearing the field and the timer before the await stops further ticks from sampling
            // this recorder and makes a second call return early at the null check.
            audioRecorder = null;
            recordingTimer?.stop();
            recordingTimer = null;
            // Only after this await is the file at recorder.path handed to the screen as the take.
            await recorder.stop();

            // If the screen went away during the stop, the take is not stored anywhere.
            if (vc == null) return;
            // The take is stored even when a warning follows, so the user can still play back a
            // take that failed the checks.
            vc.recordedURL = recorder.path;
            vc.recordedDuration = recordedDuration;
            vc.isRecording = false;
            // The check is strictly greater than: a peak of -38 counts as voice, while a peak of
            // exactly -40 or the untouched -160 of a take with no ticks does not.
            var didDetectVoice = peakPower > voiceThreshold;
            vc.didDetectVoice = didDetectVoice;

            // Only the first failing rule shows a warning, in the order length then loudness. A
            // take of exactly 5.0 seconds counts as too short and one of exactly 15.0 seconds is
            // accepted, so 9.3 seconds with a peak of -30 passes with no warning. A 3-second
            // silent take only gets the too-short message.
            if (recordedDuration <= 5.0)
                vc.showWarning("Your recording is too short – please record at least 5 seconds.".localized);
            else if (recordedDuration > 15.0)
                vc.showWarning("Your recording is too long – please keep it under 15 seconds.".localized);
            else if (!didDetectVoice)
                vc.showWarning("We couldn't hear you – check your microphone and try again.".localized);
            // Runs in every case, so the screen leaves its recording state whether or not a
            // warning was shown.
            vc.updateUI();
        }

        /// <summary>
        /// Stops and drops the player and marks the screen as not playing. It is safe to call when
        /// nothing is playing, which onRedoTapped and tearDown rely on.
        /// </summary>
        void stopPlayback()
        {
            // The player is stopped before the reference is dropped, so playback does not carry on
            // with no way to reach it.
            audioPlayer?.stop();
            audioPlayer = null;
            if (vc == null) return;
            vc.isPlayingBack = false;
            vc.updateUI();
        }

        /// <summary>
        /// Public entry to the private stop logic, for callers outside this class such as the
        /// screen itself.
        /// </summary>
        public void stopCurrentPlayback() => stopPlayback();

        /// <summary>
        /// Releases everything this controller holds: the current take, the player, the polling
        /// timer and the microphone claim. Meant to run when the screen is dismissed.
        /// </summary>
        public void tearDown()
        {
            // stopRecording is not awaited. Its field and timer cleanup happen right away, and
            // storing the take happens after the recorder stop finishes, if vc is still set by
            // then.
            stopRecording();
            stopPlayback();
            // Covers a timer left running when stopRecording returned early because there was no
            // current recorder.
            recordingTimer?.stop();
            recordingTimer = null;
            // Released unconditionally, even if this screen never claimed the microphone.
            Observers.audio.release(AudioObserver.Intent.microphoneRecording);
        }

        /// <summary>
        /// Tears down before dismissing, so recording and playback end even if the dismissal
        /// animation is still running.
        /// </summary>
        public void onCloseTapped()
        {
            tearDown();
            vc?.dismiss(true);
        }

        /// <summary>
        /// Explains the missing microphone permission and offers to open the app's microphone
        /// settings; Cancel just closes the alert.
        /// </summary>
        void showMicrophoneDeniedAlert()
        {
            if (vc == null) return;
            // Presented on vc, so the null check above is required for the alert to have a host.
            new Alert(
                title: "Microphone Access".localized,
                message: "To record a voice clip, Mitra needs access to your microphone. Tap Settings and turn on Microphone.".localized,
                style: Alert.Style.alert)
                .addAction("Cancel".localized, Alert.ActionStyle.cancel, null)
                .addAction("Settings".localized, Alert.ActionStyle.@default, () =>
                    ApplicationDaltalia.openAppSettings(AppSettingsTarget.microphone))
                .present(vc);
        }

        /// <summary>
        /// The picker is owned by the screen. A new language presumably reaches this class through
        /// vc.selectedLanguage, which updatePromptSentence reads.
        /// </summary>
        public void onLanguageTapped()
        {
            vc?.showLanguagePicker();
        }

        /// <summary>
        /// The record button's single handler, whose action depends on state. With a stored take it
        /// toggles playback of that take; with none it starts or stops recording through
        /// startRecording.
        /// </summary>
        public void onRecordTapped()
        {
            if (vc == null) return;
            // While recording, recordedURL is still null (stopRecording sets it only afterwards),
            // so a tap during a take goes to the else branch and stops it.
            var recordedURL = vc.recordedURL;
            if (recordedURL != null)
            {
                // A tap during playback only stops it, and does not restart from the beginning.
                if (vc.isPlayingBack) { stopPlayback(); return; }

                try
                {
                    // A new player is created on every play tap, reading from the stored take's
                    // path.
                    audioPlayer = new AudioPlayer(recordedURL);
                    // Finishing is reported to the screen, which then updates its own playback
                    // state. The lambda reads vc when it runs, so it does nothing once vc is null.
                    audioPlayer.onFinished = _ => vc?.audioPlayerDidFinishPlaying();
                    audioPlayer.play();
                    vc.isPlayingBack = true;
                    vc.updateUI();
                }
                catch (Exception e)
                {
                    // The constructor or play() can throw, for example when the file cannot be
                    // read. The screen is put back to not playing so the button is usable again.
                    vc.isPlayingBack = false;
                    vc.showWarning("Could not play the recording. Please try again.".localized);
                    vc.updateUI();
                    Log.print($"Could not play recording: {e}");
                }
            }
            else
            {
                // Any leftover warning from a previous take is cleared before a new attempt
                // starts.
                vc.hideWarning();
                startRecording();
            }
        }

        /// <summary>
        /// Discards the current take so the next record tap starts a fresh one. Playback is stopped
        /// first so the file is not playing while it is about to be replaced.
        /// </summary>
        public void onRedoTapped()
        {
            // Runs before the null check, so the player is released even when the screen is gone.
            stopPlayback();
            if (vc == null) return;
            // With recordedURL cleared, onRecordTapped goes back to recording. The file itself is
            // left on disk and is reused by the next take's fixed path.
            vc.recordedURL = null;
            vc.recordedDuration = 0;
            vc.currentRecordingTime = 0;
            // Reset so the next take starts with no voice detected until its own ticks show
            // otherwise.
            vc.didDetectVoice = false;
            vc.hideWarning();
            vc.updateUI();
        }

        /// <summary>
        /// Hands the take to the confirmation screen and, once a voice is named there, reloads
        /// voices and returns to the language picker with the new custom voice selected.
        /// </summary>
        public void onNextTapped()
        {
            // Without a take there is nothing to confirm, and the tap is ignored.
            var recordedURL = vc?.recordedURL;
            if (recordedURL == null) return;

            // The microphone claim is released here because recording is finished once the take
            // leaves this screen.
            Observers.audio.release(AudioObserver.Intent.microphoneRecording);

            // Only the take's path and language are passed on; duration and the voice check stay
            // on this screen.
            var confirmVC = new ConfirmVoiceViewController
            {
                recordedURL = recordedURL,
                selectedLanguage = vc.selectedLanguage
            };
            // Runs when the confirmation screen reports success with the name given to the new
            // voice.
            confirmVC.onComplete = voiceName =>
            {
                // The voice list is reloaded first so the picker already knows the new voice when
                // it is selected.
                Observers.voices.initialLoad(voices =>
                {
                    Observers.voices.loadObserveds(voices);
                    // Navigation and table updates are moved to the main queue, since the load
                    // callback may arrive on another thread.
                    DispatchQueue.main.async(() =>
                    {
                        // The navigation stack is reached through vc at the time the callback
                        // runs. If the screen is gone by then, nav is null and no navigation
                        // happens.
                        var nav = vc?.navigationController;
                        if (nav == null) return;
                        // Finds the first language picker in the stack, if any, to return to.
                        var picker = nav.viewControllers.OfType<VoiceLanguageViewController>().FirstOrDefault();
                        if (picker != null)
                        {
                            picker.selectedCustomVoice = voiceName;
                            picker.isUsingPersonalVoice = true;
                            // The picker is switched to the custom option in code so the tab
                            // control matches the isUsingPersonalVoice flag set just above.
                            picker.voiceTabCell.radioControl.setSelectedOption("Custom".localized);
                            picker.tableView.reloadData();
                            // Pops this screen and everything above the picker, leaving the picker
                            // on top showing the new voice.
                            nav.popToViewController(picker, true);
                        }
                        else
                        {
                            // With no picker in the stack there is no better target, so the user
                            // goes back to the root screen.
                            nav.popToRootViewController(true);
                        }
                    });
                });
            };
            // If vc has no navigation controller, the confirmation screen is never shown and
            // onComplete never runs, but the microphone claim has already been released above.
            vc.navigationController?.pushViewController(confirmVC, true);
        }
    }
}
