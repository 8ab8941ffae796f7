<!DOCTYPE html>
<html>
<head>
<meta name="viewport" content="width=device-width, initial-scale=1">
<style>
  body { margin: 0; height: 100vh; display: flex; align-items: center; justify-content: center; background: #2167BB; }
  .loader { width: 48px; height: 48px; border: 5px solid rgba(255, 255, 255, .3); border-top-color: #FFFFFF; border-radius: 50%; animation: spin 1s linear infinite; }
  @keyframes spin { to { transform: rotate(360deg); } }
</style>
</head>
<body><div class="loader"></div></body>
</html>
