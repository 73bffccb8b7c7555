// Envía por fetch los formularios marcados con data-ajax (archivos incluidos). Las acciones que
// responden true recargan la página; cualquier otra respuesta es un mensaje o una lista de ellos.
document.addEventListener('submit', function (e) {
    var form = e.target;
    if (!form.hasAttribute('data-ajax')) return;
    e.preventDefault();
    fetch(form.action, { method: 'POST', body: new FormData(form) })
        .then(function (r) { return r.text(); })
        .then(function (texto) {
            var respuesta;
            try { respuesta = JSON.parse(texto); } catch (x) { respuesta = texto; }
            if (respuesta === true) location.reload();
            else alert(Array.isArray(respuesta) ? respuesta.join('\n') : respuesta);
        });
});
