// Stand-in for the Azure Speech SDK (microsoft-cognitiveservices-speech-sdk) translation recognizer: recognizes with the browser's SpeechRecognition where it exists, else raises no results; translates only into the recognition language itself.

export const ResultReason = { NoMatch: 0, TranslatingSpeech: 4, TranslatedSpeech: 5 };
export const CancellationReason = { Error: 0, EndOfStream: 1 };
export const CancellationErrorCode = {
    NoError: 0, AuthenticationFailure: 1, BadRequestParameters: 2, TooManyRequests: 3, ConnectionFailure: 4,
    ServiceTimeout: 5, ServiceError: 6, RuntimeError: 7, Forbidden: 8
};

export class SpeechTranslationConfig {
    targetLanguages = [];
    speechRecognitionLanguage = 'en-US';
    static fromAuthorizationToken(authorizationToken, region) {
        const config = new SpeechTranslationConfig();
        config.authorizationToken = authorizationToken;
        config.region = region;
        return config;
    }
    addTargetLanguage(language) { this.targetLanguages.push(language); }
}

export class AudioConfig {
    static fromMicrophoneInput(deviceId) { const config = new AudioConfig(); config.deviceId = deviceId; return config; }
}

const primary = language => language.split('-')[0].toLowerCase();
const errorCodes = {
    'not-allowed': CancellationErrorCode.Forbidden, 'service-not-allowed': CancellationErrorCode.Forbidden,
    'network': CancellationErrorCode.ConnectionFailure, 'audio-capture': CancellationErrorCode.RuntimeError,
    'language-not-supported': CancellationErrorCode.BadRequestParameters
};

export class TranslationRecognizer {
    #config; #recognition; #running = false;
    recognizing; recognized; canceled;
    constructor(config, audioConfig) { this.#config = config; this.audioConfig = audioConfig; this.authorizationToken = config.authorizationToken; }
    #result(text, reason) {
        const from = primary(this.#config.speechRecognitionLanguage);
        const translations = new Map(this.#config.targetLanguages.filter(l => primary(l) === from).map(l => [l, text]));
        return { text, reason, translations: { get: language => translations.get(language), languages: [...translations.keys()] } };
    }
    #listen() {
        const Recognition = globalThis.SpeechRecognition ?? globalThis.webkitSpeechRecognition;
        if (!Recognition || !this.#running) return;
        const recognition = this.#recognition = new Recognition();
        recognition.lang = this.#config.speechRecognitionLanguage;
        recognition.continuous = true;
        recognition.interimResults = true;
        recognition.onresult = e => {
            const result = e.results[e.results.length - 1];
            const text = result[0].transcript;
            if (result.isFinal) this.recognized?.(this, { result: this.#result(text, ResultReason.TranslatedSpeech) });
            else this.recognizing?.(this, { result: this.#result(text, ResultReason.TranslatingSpeech) });
        };
        recognition.onerror = e => {
            const errorCode = errorCodes[e.error];
            if (errorCode === undefined) return;
            this.#running = false;
            this.canceled?.(this, { reason: CancellationReason.Error, errorCode, errorDetails: e.error });
        };
        recognition.onend = () => { if (this.#running && this.#recognition === recognition) this.#listen(); };
        recognition.start();
    }
    startContinuousRecognitionAsync(onSuccess, onError) {
        try { this.#running = true; this.#listen(); onSuccess?.(); }
        catch (e) { this.#running = false; onError?.(String(e)); }
    }
    stopContinuousRecognitionAsync(onSuccess, onError) {
        try { this.#running = false; this.#recognition?.stop(); this.#recognition = undefined; onSuccess?.(); }
        catch (e) { onError?.(String(e)); }
    }
    close() { this.#running = false; this.#recognition?.abort(); this.#recognition = undefined; }
}
